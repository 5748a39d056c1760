using UnityEngine;

/// <summary>
/// The values are powers of two, so devices can be combined with |, e.g. Keyboard | GameController
/// = 6. There is no [Flags] attribute, so a combined value's ToString prints the number instead of
/// the names.
/// </summary>
public enum InputDeviceType { None = 0, Pointer = 1 << 0, Keyboard = 1 << 1, GameController = 1 << 2 };

public enum JoystickType { ps3, ps2, xbox, ouya, usb, none }

public enum AnalogTypes { Left, Right, DPad, LTRT, none }

public enum AxisTypes { Horizontal, Vertical, DPadH, DPadV, none }

/// <summary>
/// Axis bits combine with |, e.g. LSX | RSY = 9. Test a single axis with (value &amp; Axes.RSY) !=
/// 0, because Enum.HasFlag does not exist in .NET 3.5.
/// </summary>
[System.Flags]
public enum Axes : uint
{
	None = 0, LSX = 1, LSY = 2, RSX = 4, RSY = 8
}

[System.Flags]
public enum Buttons : uint
{
	/// <summary>
	/// The value 0 means nothing is held. Test a button with a bitwise &amp;, e.g. DPU | DPL =
	/// 1280, and 1280 &amp; DPU != 0 means up is pressed.
	/// </summary>
	None 	  = 0,    //No buttons pressed
	O 	  = 1,    //Button1
	U = 2,    //Button2
	Y      = 4,    //Button3
	A      = 8,    //Button4
	Back 	  = 16,   //BACK
	Start    = 32,   //START
	/// <summary>
	/// Value 64 is not assigned, so the D-pad bits start at 128.
	/// </summary>
	DPC = 128,     //PS only
	DPU  = 256,    //Up   on the D-pad
	DPD  = 512,    //Down on the D-pad
	DPL  = 1024,   //Left on the D-pad
	DPR = 2048,   //Right  on the D-pad
	L1 = 4096,  //Bumper1
	R1 = 8192,  //Bumper2
	L2  = 16384,     //Trigger1
	R2 = 32768,    //Trigger2
	L3 = 65536,    //Press Joystick1
	R3 = 131072,     //Press Joystick2
}
