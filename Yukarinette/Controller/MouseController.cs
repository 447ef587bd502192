/*
 * Reads the system mouse's first three buttons through DirectInput and turns clicks into speech
 * triggers, following the same pattern as the keyboard and joystick controllers. Initialize builds
 * the button table and acquires the mouse, and Start polls on a background task every 10 ms.
 * Dispose stops that task and releases the device. Save and Load exchange ModButtons with
 * ConfigManager's MouseSounds by Name.
 */
using SharpDX.DirectInput;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Yukarinette.Data;

namespace Yukarinette.Controller
{
    /// <summary>
    /// マウスのコントローラー
    /// </summary>
    public class MouseController : DeviceBaseController
    {
        #region プロパティ
        /// <summary>
        /// インスタンス
        /// </summary>
        public static MouseController Instance { get; protected set; } = new MouseController();
        /// <summary>
        /// DirectIput
        /// </summary>
        DirectInput _di;
        /// <summary>
        /// マウス
        /// </summary>
        Mouse _mouse;
        #endregion


        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        MouseController()
        {
        }
        #endregion


        #region メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            List<MouseData> list = new List<MouseData>();

            // ButtonNo indexes the mouse state's Buttons array: 0 is left, 1 is right and 2 is the
            // wheel click, as the labels say.
            list.Add(new MouseData(0, "左クリック"));
            list.Add(new MouseData(1, "右クリック"));
            list.Add(new MouseData(2, "ホイールクリック"));

            Buttons = list.ToArray();

            Create();
        }

        /// <summary>
        /// マウスの生成を行います。
        /// </summary>
        private void Create()
        {
            try
            {
                // Mouse wraps the system mouse, so no device enumeration precedes it.
                this._di = new DirectInput();
                this._mouse = new Mouse(this._di);
                this._mouse.Acquire();

                IsConnected = true;
            }
            catch (System.Exception ex)
            {
                // On failure, whichever object was created is released and the controller is
                // marked disconnected.
                if (_di != null) _di.Dispose();
                if (_mouse != null) _mouse.Dispose();

                IsConnected = false;
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        public override void Save()
        {
            var list = new List<KeySoundData>();

            // Each modifier binding becomes one KeySoundData tagged with its button's Name, and
            // the result replaces MouseSounds as a whole.
            foreach (var data in Buttons)
            {
                foreach (var mod in data.ModButtons)
                {
                    list.Add(mod.CreateKeySoundData(data.Name));
                }
            }

            ConfigManager.Instance.Data.MouseSounds = list.ToArray();
        }


        /// <summary>
        /// ロード
        /// </summary>
        public override void Load()
        {
            foreach (var setting in ConfigManager.Instance.Data.MouseSounds)
            {
                foreach (var data in Buttons)
                {
                    // The first button whose Name equals the setting's MainButton receives a new
                    // binding loaded from it. Unmatched settings are skipped.
                    if (data.Name == setting.MainButton)
                    {
                        data.AddModButton().LoadKeySoundData(setting);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 解放
        /// </summary>
        public override void Dispose()
        {
            // Stopping the loop before release keeps the polling task off a disposed device. The
            // wait below lasts at most 1000 × 10 ms.
            _dispose = true;
            _loop = false;

            int count = 0;
            while (_start && count++ < 1000)
            {
                Thread.Sleep(10);
            }

            try
            {
                if (_di != null) _di.Dispose();
                if (_mouse != null) _mouse.Dispose();
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// 開始
        /// </summary>
        public override void Start()
        {
            // _start stays true until the task below exits, and that is what Dispose waits on.
            _loop = true;
            _start = true;

            Task.Run(() =>
            {
                try
                {
                    var key = KeyController.Instance;

                    //ゲーム用のメインループ
                    while (_loop && !_dispose)
                    {
                        foreach (MouseData data in Buttons)
                        {
                            // Reads a fresh state for each button and indexes its Buttons array by
                            // ButtonNo.
                            if (this._mouse.GetCurrentState().Buttons[data.ButtonNo])
                            {
                                // Speech fires once per press, on the change from released to
                                // pressed. It receives the shared pressed list before this button
                                // is added to it.
                                if (data.IsRelease)
                                {
                                    data.IsRelease = false;
                                    data.Speech(KeyController.Instance.PressButtons);

                                    key.Add(data);
                                }
                            }
                            else
                            {
                                // Release re-arms the button and drops it from the shared list.
                                if (!data.IsRelease)
                                {
                                    data.IsRelease = true;
                                    key.Remove(data);
                                }
                            }
                        }

                        Thread.Sleep(10);
                    }
                }
                catch (System.Exception)
                {
                    // An exception ends the loop and marks the mouse disconnected. _start is still
                    // cleared afterwards.
                    IsConnected = false;
                }

                _start = false;
            });
        }
        #endregion
    }
}
