using UnityEngine;
using System;

public class CDebug{

	/// <summary>
	/// Log messages are thrown away; warnings, errors and exceptions still reach the Unity console.
	/// </summary>
	public static void Log(string message)
	{			
	}

	//! Wraps the standard LogWarning method in Unity
	public static void LogWarning(string message)
	{
        UnityEngine.Debug.LogWarning(message);            
	}

	//! Wraps the standard LogError method in Unity
	public static void LogError(string message)
	{
        UnityEngine.Debug.LogError(message);            
	}

	//! Wraps the standard LogException method in Unity
	public static void LogException(Exception exception)
	{
		UnityEngine.Debug.LogException(exception);			
	}
}
