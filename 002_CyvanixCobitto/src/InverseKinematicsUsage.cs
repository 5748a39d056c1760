/*
 * Integer-backed enum of inverse kinematics usage kinds, with None as the zero default.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace Cyvanix.Cobitto
{
	[System.Serializable]
	public enum InverseKinematicsUsage : int
	{
		None,
		Nui,
		Basic,
		Tip,
		Collision,
	}
}
