/*
 * Reads the system keyboard through DirectInput and turns key presses into speech triggers.
 * Initialize lays out a fixed key table, roughly in the row order of a Japanese keyboard, then
 * acquires the keyboard. Start polls its state every 10 ms on a background task, speaking once per
 * fresh press and keeping KeyController's shared pressed list current. Dispose stops the task
 * before releasing DirectInput. Save and Load exchange each key's ModButtons with ConfigManager's
 * KeyboardSounds, matched by Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Yukarinette.Data;
using SharpDX.DirectInput;

namespace Yukarinette.Controller
{
    /// <summary>
    /// キーボードコントローラー
    /// </summary>
    public class KeyboardController : DeviceBaseController
    {
        #region プロパティ
        /// <summary>
        /// インスタンス
        /// </summary>
        public static KeyboardController Instance { get; protected set; } = new KeyboardController();
        /// <summary>
        /// DirectIput
        /// </summary>
        DirectInput _di;
        /// <summary>
        /// キーボード
        /// </summary>
        Keyboard _keyboard;
        #endregion


        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        KeyboardController()
        {
        }
        #endregion


        #region メソッド
        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize()
        {
            // Each entry pairs a DirectInput Key code, which the polling loop tests, with an
            // optional display string. Only keys listed here can trigger anything.
            List<KeyboardButtonData> list = new List<KeyboardButtonData>();

            list.Add(new KeyboardButtonData(Key.Escape, "ESC"));
            list.Add(new KeyboardButtonData(Key.F1));
            list.Add(new KeyboardButtonData(Key.F2));
            list.Add(new KeyboardButtonData(Key.F3));
            list.Add(new KeyboardButtonData(Key.F4));
            list.Add(new KeyboardButtonData(Key.F5));
            list.Add(new KeyboardButtonData(Key.F6));
            list.Add(new KeyboardButtonData(Key.F7));
            list.Add(new KeyboardButtonData(Key.F8));
            list.Add(new KeyboardButtonData(Key.F9));
            list.Add(new KeyboardButtonData(Key.F10));
            list.Add(new KeyboardButtonData(Key.F11));
            list.Add(new KeyboardButtonData(Key.F12));

            list.Add(new KeyboardButtonData(Key.D1, "1"));
            list.Add(new KeyboardButtonData(Key.D2, "2"));
            list.Add(new KeyboardButtonData(Key.D3, "3"));
            list.Add(new KeyboardButtonData(Key.D4, "4"));
            list.Add(new KeyboardButtonData(Key.D5, "5"));
            list.Add(new KeyboardButtonData(Key.D6, "6"));
            list.Add(new KeyboardButtonData(Key.D7, "7"));
            list.Add(new KeyboardButtonData(Key.D8, "8"));
            list.Add(new KeyboardButtonData(Key.D9, "9"));
            list.Add(new KeyboardButtonData(Key.D0, "0"));
            list.Add(new KeyboardButtonData(Key.Minus, "-"));
            // On Japanese layouts the caret key reports the same DirectInput code as the
            // PreviousTrack media key, so that code stands for ^ here.
            list.Add(new KeyboardButtonData(Key.PreviousTrack, "^"));
            // Yen is a key found on Japanese layouts, like AT, Colon, NoConvert and Convert below.
            list.Add(new KeyboardButtonData(Key.Yen, "￥"));
            list.Add(new KeyboardButtonData(Key.Back, "BS"));

            list.Add(new KeyboardButtonData(Key.Tab));
            list.Add(new KeyboardButtonData(Key.Q));
            list.Add(new KeyboardButtonData(Key.W));
            list.Add(new KeyboardButtonData(Key.E));
            list.Add(new KeyboardButtonData(Key.R));
            list.Add(new KeyboardButtonData(Key.T));
            list.Add(new KeyboardButtonData(Key.Y));
            list.Add(new KeyboardButtonData(Key.U));
            list.Add(new KeyboardButtonData(Key.I));
            list.Add(new KeyboardButtonData(Key.O));
            list.Add(new KeyboardButtonData(Key.P));
            list.Add(new KeyboardButtonData(Key.AT, "@"));
            list.Add(new KeyboardButtonData(Key.LeftBracket, "["));
            list.Add(new KeyboardButtonData(Key.Return, "Enter"));

            list.Add(new KeyboardButtonData(Key.A));
            list.Add(new KeyboardButtonData(Key.S));
            list.Add(new KeyboardButtonData(Key.D));
            list.Add(new KeyboardButtonData(Key.F));
            list.Add(new KeyboardButtonData(Key.G));
            list.Add(new KeyboardButtonData(Key.H));
            list.Add(new KeyboardButtonData(Key.J));
            list.Add(new KeyboardButtonData(Key.K));
            list.Add(new KeyboardButtonData(Key.L));
            list.Add(new KeyboardButtonData(Key.Semicolon, ";"));
            list.Add(new KeyboardButtonData(Key.Colon, ":"));
            list.Add(new KeyboardButtonData(Key.RightBracket, "]"));

            list.Add(new KeyboardButtonData(Key.LeftShift, "LShift"));
            list.Add(new KeyboardButtonData(Key.Z));
            list.Add(new KeyboardButtonData(Key.X));
            list.Add(new KeyboardButtonData(Key.C));
            list.Add(new KeyboardButtonData(Key.V));
            list.Add(new KeyboardButtonData(Key.B));
            list.Add(new KeyboardButtonData(Key.N));
            list.Add(new KeyboardButtonData(Key.M));
            list.Add(new KeyboardButtonData(Key.Comma, ","));
            list.Add(new KeyboardButtonData(Key.Period, "."));
            list.Add(new KeyboardButtonData(Key.Slash, "/"));
            list.Add(new KeyboardButtonData(Key.Backslash, "＼"));         
            list.Add(new KeyboardButtonData(Key.RightShift, "RShift"));

            list.Add(new KeyboardButtonData(Key.LeftControl, "LCtrl"));
            list.Add(new KeyboardButtonData(Key.LeftWindowsKey, "LWin"));
            list.Add(new KeyboardButtonData(Key.LeftAlt, "LAlt"));
            list.Add(new KeyboardButtonData(Key.NoConvert, "無変換"));
            list.Add(new KeyboardButtonData(Key.Space, "Space"));
            list.Add(new KeyboardButtonData(Key.Convert, "変換"));
            list.Add(new KeyboardButtonData(Key.RightAlt, "RAlt"));
            list.Add(new KeyboardButtonData(Key.RightWindowsKey, "RWin"));
            list.Add(new KeyboardButtonData(Key.Applications, "App"));
            list.Add(new KeyboardButtonData(Key.RightControl, "RCtrl"));

            list.Add(new KeyboardButtonData(Key.PrintScreen, "PrtScr"));
            list.Add(new KeyboardButtonData(Key.ScrollLock, "ScrLk"));
            list.Add(new KeyboardButtonData(Key.Pause));
            list.Add(new KeyboardButtonData(Key.Insert, "Ins"));
            list.Add(new KeyboardButtonData(Key.Home));
            list.Add(new KeyboardButtonData(Key.PageUp, "PgUp"));
            list.Add(new KeyboardButtonData(Key.Delete, "Del"));
            list.Add(new KeyboardButtonData(Key.End));
            list.Add(new KeyboardButtonData(Key.PageDown, "PgDn"));
            list.Add(new KeyboardButtonData(Key.Up, "↑"));
            list.Add(new KeyboardButtonData(Key.Left, "←"));
            list.Add(new KeyboardButtonData(Key.Down, "↓"));
            list.Add(new KeyboardButtonData(Key.Right, "→"));


            // The numeric keypad is listed by physical position, from 7-8-9 down to 0, not by
            // value.
            list.Add(new KeyboardButtonData(Key.NumberLock, "NumLk"));
            list.Add(new KeyboardButtonData(Key.NumberPad7, "Num7"));
            list.Add(new KeyboardButtonData(Key.NumberPad8, "Num8"));
            list.Add(new KeyboardButtonData(Key.NumberPad9, "Num9"));
            list.Add(new KeyboardButtonData(Key.NumberPad4, "Num4"));
            list.Add(new KeyboardButtonData(Key.NumberPad5, "Num5"));
            list.Add(new KeyboardButtonData(Key.NumberPad6, "Num6"));
            list.Add(new KeyboardButtonData(Key.NumberPad1, "Num1"));
            list.Add(new KeyboardButtonData(Key.NumberPad2, "Num2"));
            list.Add(new KeyboardButtonData(Key.NumberPad3, "Num3"));
            list.Add(new KeyboardButtonData(Key.NumberPadEnter, "NumEnter"));
            list.Add(new KeyboardButtonData(Key.NumberPad0, "Num0"));

            // Buttons must be filled before Start, Save or Load run, because each of them walks
            // this array.
            Buttons = list.ToArray();

            // The device is opened after the table is built, so a failure to acquire leaves the
            // buttons in place but the controller disconnected.
            Create();
        }

        /// <summary>
        /// キーボードの生成を行います。
        /// </summary>
        private void Create()
        {
            try
            {
                // No device enumeration is needed, because DirectInput's Keyboard wraps the system
                // keyboard. Create fails only if creation or Acquire throws.
                this._di = new DirectInput();
                this._keyboard = new Keyboard(this._di);
                this._keyboard.Acquire();

                // Set only once creation and Acquire have both returned.
                IsConnected = true;
            }
            catch (System.Exception ex)
            {
                // Cleanup runs in its own try so that a failing Dispose cannot escape Create.
                // Either way the controller ends disconnected.
                try
                {
                    if (_di != null) _di.Dispose();
                    if (_keyboard != null) _keyboard.Dispose();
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

            // Flattens every modifier binding of every key into one KeySoundData tagged with the
            // owning key's Name. The result replaces KeyboardSounds as a whole, so a key with no
            // bindings contributes nothing.
            foreach (var data in Buttons)
            {
                foreach (var mod in data.ModButtons)
                {
                    list.Add(mod.CreateKeySoundData(data.Name));
                }
            }

            ConfigManager.Instance.Data.KeyboardSounds = list.ToArray();
        }


        /// <summary>
        /// ロード
        /// </summary>
        public override void Load()
        {
            // Each saved setting goes to the first key whose Name matches its MainButton, which
            // gains a new modifier binding filled from it. A setting matching no key is dropped,
            // so a key's Name must stay the same between runs for its bindings to come back.
            foreach (var setting in ConfigManager.Instance.Data.KeyboardSounds)
            {
                foreach (var data in Buttons)
                {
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
            // Both flags are cleared before anything is released, so the polling task stops
            // reading the keyboard first.
            _dispose = true;
            _loop = false;

            int count = 0;
            // Waits up to 1000 × 10 ms (about ten seconds) for the task to clear _start. If it has
            // not, disposal goes ahead anyway.
            while (_start && count++ < 1000)
            {
                Thread.Sleep(10);
            }

            // Errors while releasing are ignored, so Dispose always returns.
            try
            {
                if (_di != null) _di.Dispose();
                if (_keyboard != null) _keyboard.Dispose();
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
            // A keyboard that failed to open gets no polling task.
            if (!IsConnected) return;
            _loop = true;
            _start = true;

            // The loop runs on a thread-pool task, so Start returns at once. _start marks the task
            // as running until it ends.
            Task.Run(() =>
            {
                try
                {
                    var key = KeyController.Instance;

                    //ゲーム用のメインループ
                    while (_loop && !_dispose)
                    {
                        foreach (KeyboardButtonData data in Buttons)
                        {
                            // A fresh state is read for each key and tested with IsPressed on that
                            // key's code.
                            if (_keyboard.GetCurrentState().IsPressed(data.Key))
                            {
                                // IsRelease arms the key, so speech fires only on the change from
                                // released to pressed. Speech gets the shared pressed list before
                                // this key joins it, so it sees keys already held, for example
                                // LShift when A goes down after it.
                                if (data.IsRelease)
                                {
                                    data.IsRelease = false;
                                    data.Speech(KeyController.Instance.PressButtons);

                                    key.Add(data);
                                }
                            }
                            else
                            {
                                // Releasing re-arms the key and takes it off the shared list, so
                                // it no longer counts as held for other keys' speech.
                                if (!data.IsRelease)
                                {
                                    data.IsRelease = true;
                                    key.Remove(data);
                                }
                            }
                        }

                        // The 10 ms pause sets the polling rate at roughly 100 checks a second.
                        Thread.Sleep(10);
                    }
                }
                catch (System.Exception)
                {
                    // Any exception ends the loop and marks the keyboard disconnected.
                    IsConnected = false;
                }

                // Cleared after the try, so Dispose's wait ends whether the loop stopped normally
                // or through an exception.
                _start = false;
            });
        }
        #endregion
    }
}
