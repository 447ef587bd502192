// Stand-in for SharpDX.DirectInput (DirectInput access to the keyboard, joysticks and the mouse: devices, which
// no registry here serves). It has only the members that Yukarinette's controllers call. It finds no game
// controller and reports nothing pressed, so the controllers start and stay idle.
using System;
using System.Collections.Generic;

namespace SharpDX.DirectInput
{
	public enum DeviceClass { All, Device, Pointer, Keyboard, GameControl }

	[Flags]
	public enum DeviceEnumerationFlags { AllDevices = 0, AttachedOnly = 1 }

	/// <summary>The keys, by the names the keyboard controller uses.</summary>
	public enum Key
	{
		Escape, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		D1, D2, D3, D4, D5, D6, D7, D8, D9, D0, Minus, PreviousTrack, Yen, Back,
		Tab, Q, W, E, R, T, Y, U, I, O, P, AT, LeftBracket, Return,
		A, S, D, F, G, H, J, K, L, Semicolon, Colon, RightBracket,
		LeftShift, Z, X, C, V, B, N, M, Comma, Period, Slash, Backslash, RightShift,
		LeftControl, LeftWindowsKey, LeftAlt, NoConvert, Space, Convert, RightAlt, RightWindowsKey, Applications, RightControl,
		PrintScreen, ScrollLock, Pause, Insert, Home, PageUp, Delete, End, PageDown, Up, Left, Down, Right,
		NumberLock, NumberPad7, NumberPad8, NumberPad9, NumberPad4, NumberPad5, NumberPad6, NumberPad1, NumberPad2, NumberPad3, NumberPadEnter, NumberPad0,
	}

	public class DeviceInstance
	{
		public Guid InstanceGuid { get; set; }
	}

	public class DirectInput : IDisposable
	{
		public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags)
		{
			return new List<DeviceInstance>();
		}

		public void Dispose()
		{
		}
	}

	public abstract class Device<TState> : IDisposable where TState : new()
	{
		public void Acquire()
		{
		}

		/// <summary>The state of a device that nothing presses.</summary>
		public TState GetCurrentState()
		{
			return new TState();
		}

		public void Dispose()
		{
		}
	}

	public class KeyboardState
	{
		public bool IsPressed(Key key)
		{
			return false;
		}
	}

	public class MouseState
	{
		public bool[] Buttons { get; } = new bool[8];
	}

	public class JoystickState
	{
		public bool[] Buttons { get; } = new bool[128];
		public int[] PointOfViewControllers { get; } = { -1, -1, -1, -1 };
	}

	public class Keyboard : Device<KeyboardState>
	{
		public Keyboard(DirectInput directInput)
		{
		}
	}

	public class Mouse : Device<MouseState>
	{
		public Mouse(DirectInput directInput)
		{
		}
	}

	public class Joystick : Device<JoystickState>
	{
		public Joystick(DirectInput directInput, Guid instanceGuid)
		{
		}
	}
}
