/*
 * Polls the first attached game controller through DirectInput and turns its button and POV
 * presses into speech triggers. Initialize fills the fixed Buttons table and then opens the
 * device. Start runs a background loop that reads the device every 10 ms, speaks once per fresh
 * press and keeps KeyController's shared pressed list current. Dispose stops that loop before
 * releasing the device. Save and Load exchange ModButtons with ConfigManager's JoystickSounds,
 * matched by button Name.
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
    /// ジョイスティックコントローラー
    /// </summary>
    public class JoystickController : DeviceBaseController
    {
        #region プロパティ
        /// <summary>
        /// インスタンス
        /// </summary>
        public static JoystickController Instance { get; protected set; } = new JoystickController();
        /// <summary>
        /// DirectInput
        /// </summary>
        DirectInput _di;
        /// <summary>
        /// ジョイスティック
        /// </summary>
        Joystick _joystick;
        #endregion


        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        JoystickController()
        {
        }
        #endregion


        #region メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // The first ten entries use the number as an index into the controller state's Buttons
            // array. The four POV entries instead carry a direction in degrees, which IsPovPressed
            // compares against the hat reading.
            List<JoystickData> list = new List<JoystickData>();

            list.Add(new JoystickData(0, false, "ボタン1"));
            list.Add(new JoystickData(1, false, "ボタン2"));
            list.Add(new JoystickData(2, false, "ボタン3"));
            list.Add(new JoystickData(3, false, "ボタン4"));
            list.Add(new JoystickData(4, false, "ボタン5"));
            list.Add(new JoystickData(5, false, "ボタン6"));
            list.Add(new JoystickData(6, false, "ボタン7"));
            list.Add(new JoystickData(7, false, "ボタン8"));
            list.Add(new JoystickData(8, false, "ボタン9"));
            list.Add(new JoystickData(9, false, "ボタン10"));
            list.Add(new JoystickData(0, true, "POV↑"));
            list.Add(new JoystickData(90, true, "POV→"));
            list.Add(new JoystickData(180, true, "POV↓"));
            list.Add(new JoystickData(270, true, "POV←"));

            Buttons = list.ToArray();

            Create();
        }

        /// <summary>
        /// ゲームパッドの生成を行います。
        /// </summary>
        private void Create()
        {
            try
            {
                //DirectInputインスタンス生成
                this._di = new DirectInput();
                //接続されているゲームパッドを取得します。
                var gameControllerInstances =
                    this._di.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly);

                // With no controller attached, the DirectInput object is released and the
                // controller stays disconnected, so Start returns without polling.
                if (gameControllerInstances.Count == 0)
                {
                    //見つからなかった場合
                    this._di.Dispose();
                    IsConnected = false;
                    return;
                }

                //ゲームパッドインスタンス生成
                this._joystick = new Joystick(this._di, gameControllerInstances[0].InstanceGuid);
                //デバイス確認開始
                this._joystick.Acquire();

                IsConnected = true;
            }
            catch (System.Exception ex)
            {
                // A failure while opening releases whatever was created. Errors from that cleanup
                // are swallowed, so the controller still ends up disconnected.
                try
                {
                    if (_di != null) _di.Dispose();
                    if (_joystick != null) _joystick.Dispose();
                }
                catch (System.Exception)
                {

                }
                IsConnected = false;
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        public override void Save()
        {
            var list = new List<KeySoundData>();

            // Every modifier binding of every button becomes one KeySoundData tagged with its
            // owning button's Name. The flattened array replaces the stored joystick settings as a
            // whole.
            foreach (var data in Buttons)
            {
                foreach (var mod in data.ModButtons)
                {
                    list.Add(mod.CreateKeySoundData(data.Name));
                }
            }

            ConfigManager.Instance.Data.JoystickSounds = list.ToArray();
        }


        /// <summary>
        /// ロード
        /// </summary>
        public override void Load()
        {
            foreach (var setting in ConfigManager.Instance.Data.JoystickSounds)
            {
                foreach (var data in Buttons)
                {
                    // A setting attaches to the first button whose Name equals its MainButton.
                    // Settings naming no current button are skipped, so a renamed button loses its
                    // saved entries.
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
            // Clearing the loop flags first lets the polling task leave its loop before the device
            // is disposed underneath it.
            _dispose = true;
            _loop = false;

            int count = 0;
            // Waits for the task to clear _start, for at most 1000 sleeps of 10 ms (about ten
            // seconds), then proceeds regardless.
            while (_start && count++ < 1000)
            {
                Thread.Sleep(10);
            }

            try
            {
                if (_di != null) _di.Dispose();
                if (_joystick != null) _joystick.Dispose();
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
            if (!IsConnected) return;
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
                        bool push = false;

                        foreach (JoystickData data in Buttons)
                        {
                            // The state is read afresh for each entry. POV entries test only the
                            // first hat, and plain entries index Buttons by ButtonNo.
                            if (data.IsPOV)
                                push = IsPovPressed(_joystick.GetCurrentState().PointOfViewControllers[0], data.ButtonNo);
                            else
                                push = _joystick.GetCurrentState().Buttons[data.ButtonNo];

                            if (push)
                            {
                                // IsRelease makes this edge-triggered, so speech fires once on the
                                // change from released to pressed, not on every poll while held.
                                // Speech gets the shared list before this button joins it, so it
                                // sees only other buttons already held.
                                if (data.IsRelease)
                                {
                                    data.IsRelease = false;
                                    data.Speech(KeyController.Instance.PressButtons);

                                    key.Add(data);
                                }
                            }
                            else
                            {
                                // On release the flag is re-armed and the button leaves the shared
                                // list, so a later press speaks again.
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
                    // Any exception ends the loop and marks the controller disconnected. _start is
                    // still cleared below, so Dispose does not wait out its timeout.
                    IsConnected = false;
                }

                _start = false;
            });
        }

        private bool IsPovPressed(int pov, int btn)
        {
            // The reading is in hundredths of a degree clockwise from up, and -1 is treated as
            // centred. Up wraps past zero, so it uses OR. Ranges share their edges: pov 4500
            // matches both btn 0 and btn 90, while pov 9000 matches only btn 90.
            if (pov == -1) return false;
            if (btn == 0) return (31500 <= pov || pov <= 4500);
            if (btn == 90) return (4500 <= pov && pov <= 13500);
            if (btn == 180) return (13500 <= pov && pov <= 22500);
            if (btn == 270) return (22500 <= pov && pov <= 31500);
            return false;
        }

        #endregion
    }
}
