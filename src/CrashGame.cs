/*
 * Deliberately terminates the process through the Windows RaiseException call, on enable when
 * crashOnEnable is set or whenever Crash is called.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class CrashGame : MonoBehaviour
{
    [SerializeField]
    protected bool crashOnEnable = true;

    private void OnEnable()
    {
        if (crashOnEnable)
            Crash();
    }

    public void Crash()
    {
        RaiseException(13, 0, 0, new System.IntPtr(1));
    }

    [DllImport("kernel32.dll")]
    private static extern void RaiseException(uint dwExceptionCode, uint dwExceptionFlags, uint nNumberOfArguments, System.IntPtr lpArguments);
}
