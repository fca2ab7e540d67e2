/*
 * Calls an overridable hook through a serializable plain class held by a MonoBehaviour: Start
 * stores testtest in the base-typed field, and Derp dispatches to TestTest's override, which logs
 * the array length.
 */
using UnityEngine;

public abstract class TEST
{
    protected virtual void OnDerp() {
        
    }

    public void Derp() {
        OnDerp();
    }
}

[System.Serializable]
public class TestTest : TEST
{

    public int[] ints;

    protected override void OnDerp()
    {
        Debug.Log(ints.Length);
    }
}


// TestOutsider
public abstract class TestOutsider : MonoBehaviour
{
    internal TEST test;

    public TestTest testtest;
}

// TestOutsiderTestOutsider
public class TestOutsiderTestOutsider : TestOutsider
{

    void Start()
    {
        test = testtest;

        test.Derp();
    }
}
