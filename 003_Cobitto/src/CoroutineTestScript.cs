/*
 * Builds a string in a coroutine chain. A adds "a", then B and C each wait one frame before
 * appending, so the box shows "a", "ab", then "abc".
 */
using System.Collections;
using UnityEngine;
using Cyvanix.Cobitto;

public class CoroutineTestScript : MonoBehaviour
{
	public string	text	= string.Empty;

	private IEnumerator Start()
	{
		yield return StartCoroutine(A());
	}

	private IEnumerator A()
	{
		text	+= "a";
		
		// Yielding on each nested coroutine makes C start only after B finishes.
		yield return StartCoroutine(B());
		yield return StartCoroutine(C());
	}

	private IEnumerator B()
	{
		yield return null;
		text	+= "b";
	}

	private IEnumerator C()
	{
		yield return null;
		text	+= "c";
	}
	
	private void Update()
	{
	}

	private void OnGUI()
	{
		GUILayout.Box(text);
	}
}
