using System;
using System.Runtime.InteropServices;

namespace Torritix.GalveVex.Common.Utilities
{
  /// <summary>
  /// Machine code laid in executable memory and called through a delegate of type
  /// <typeparamref name="T"/>; the memory is released on Dispose.
  /// </summary>
  internal sealed class MachineCode<T> : IDisposable where T : Delegate
  {
    private const uint MEM_COMMIT = 0x1000;
    private const uint MEM_RESERVE = 0x2000;
    private const uint MEM_RELEASE = 0x8000;
    private const uint PAGE_EXECUTE_READWRITE = 0x40;

    private IntPtr _memory;

    public MachineCode(byte[] code)
    {
      _memory = ExecutableMemory.VirtualAlloc(IntPtr.Zero, (UIntPtr)code.Length, MEM_COMMIT | MEM_RESERVE, PAGE_EXECUTE_READWRITE);
      if (_memory == IntPtr.Zero)
      {
        throw new OutOfMemoryException($"VirtualAlloc failed: {Marshal.GetLastWin32Error()}");
      }

      Marshal.Copy(code, 0, _memory, code.Length);
      Delegate = Marshal.GetDelegateForFunctionPointer<T>(_memory);
    }

    public T Delegate { get; }

    public void Dispose()
    {
      if (_memory != IntPtr.Zero)
      {
        ExecutableMemory.VirtualFree(_memory, UIntPtr.Zero, MEM_RELEASE);
        _memory = IntPtr.Zero;
      }
    }
  }

  internal static class ExecutableMemory
  {
    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern IntPtr VirtualAlloc(IntPtr address, UIntPtr size, uint allocationType, uint protect);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool VirtualFree(IntPtr address, UIntPtr size, uint freeType);
  }

  /// <summary>The processor architecture is not one the code supports.</summary>
  public class ArchitectureNotSupportedException : Exception
  {
    public ArchitectureNotSupportedException(string message) : base(message)
    {
    }
  }

  /// <summary>The processor's vendor is not one the code supports.</summary>
  public class CpuNotSupportedException : Exception
  {
    public CpuNotSupportedException(string message) : base(message)
    {
    }
  }

  /// <summary>One logical processor that work can be pinned to.</summary>
  public interface IProcessorAffinity
  {
    uint SocketId { get; }
    string? CoreId { get; }
    uint ThreadId { get; }

    /// <summary>Runs the action on a thread pinned to this processor.</summary>
    void Run(Action action);
  }
}
