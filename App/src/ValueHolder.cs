/*
 * Component holding a bool, int and uint, the uint defaulting to 1.
 */
using UnityEngine;

public class ValueHolder : MonoBehaviour {
	
	public bool thisBool;
	public int thisInt;
	public uint thisUInt = 1;
}
