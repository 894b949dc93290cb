/*
 * Lists every logical processor and runs a CPUID read on a thread pinned to each one. It builds
 * one ProcessorAffinity per processor, holding its socket, thread, core label and CPU identity.
 * Run lets callers execute work on such a pinned thread and rethrows any failure on the calling
 * thread. GetAllProcessorAffinities caches the list under a lock, so after a successful call it is
 * never built again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PInvoke;
using Torritix.GalveVex.Sdk.Common.Utilities.Logging;

namespace Torritix.GalveVex.Common.Utilities;

public class ProcessorAffinity : IProcessorAffinity
{
  public uint SocketId { get; private set; }
  public string? CoreId { get; internal set; }
  public uint ThreadId { get; private set; }

  /// <summary>
  /// Starts a new thread, pins it to this instance's group and mask, and blocks until the action
  /// ends. Because the action runs on that thread, any thread-bound state it sets does not reach
  /// the caller.
  /// </summary>
  public void Run(Action action)
  {
    // only one ProcessorAffinity instance is returned per CPU and all affinities are known
    // at enumeration, so SHouldn't need to lock for _group and _mask.

    Exception? exception = null;

    void thread()
    {
      try
      {
        Kernel32.GROUP_AFFINITY groupAffinity = new()
        {
          Group = _group,
          Mask = (nuint)_mask
        };

        nint threadHandle = Kernel32.GetCurrentThread();

        if (threadHandle == 0 || !Kernel32.SetThreadGroupAffinity(threadHandle, ref groupAffinity, out _))
        {
          throw new Exception($"failed to set thread group affinity: group = {_group}, mask = {_mask:X}h");
        }

        string desc = $"processor '{_brandName ?? "N/A"}', {_familyId:X2}_{_modelId:X2}H, Stepping {_siliconStepping}";
        // With _familyId 6 and _modelId 0x55 this yields "06_55H". It is stored in a named thread
        // data slot that the action can read on this same thread.
        Thread.SetData(Thread.GetNamedDataSlot("ProcessorDescription"), desc);

        action();
      }
      catch (Exception ex)
      {
        // The exception is captured rather than left to escape the worker thread, so it can be
        // rethrown to the caller after Join.
        exception = ex;
      }
    }

    Thread t = new(thread)
    {
      Name = "ProcessorAffinityThread"
    };

    t.Start();
    t.Join();

    if (exception != null)
    {
      throw exception;
    }
  }

  public static List<IProcessorAffinity> GetAllProcessorAffinities(IDtpLog? log)
  {
    lock (_staticSync)
    {
      // The first call builds the list and uses its log; later calls return the cached list and
      // ignore log. If building throws, nothing is cached and the next call retries.
      return _allProcessorAffinities ??= _GetAllProcessorAffinities(log);
    }
  }

  private static List<IProcessorAffinity> _GetAllProcessorAffinities(IDtpLog? log)
  {
    List<IProcessorAffinity>? result = null;
    Exception? exception = null;

    ushort processorGroupNum = Kernel32.GetActiveProcessorGroupCount();

    Thread t = new(() =>
    {
      result = [];

      #region find brand names, SKUs, using CPUID

      static List<(uint socketId, string coreType, ProcessorAffinity instance)> __GetProcessorInfo()
      {
        List<(uint, string, ProcessorAffinity)> result = [];

        CpuId.CpuIdInfo cpuid;

        try
        {
          // This read runs on the unpinned worker thread, so an unsupported architecture fails
          // here, wrapped, before any pinning is tried.
          cpuid = CpuId.ReadProcessorInfo();
        }
        catch (ArchitectureNotSupportedException ex)
        {
          throw new Exception("failed to read processor info using CPUID", ex);
        }

        for (int i = 0; i < Environment.ProcessorCount; i++)
        {
          ProcessorAffinity pa = new();
          // The processor index is split into groups of 64; for example, index 70 gives group 1
          // and mask 1 << 6 = 0x40.
          pa._group = (ushort)(i >> 6);
          pa._mask = 1UL << (i & 0x003f);
          // Each entry gets the values from a CPUID read on the processor it pins to.
          pa.Run(() => cpuid = CpuId.ReadProcessorInfo());
          pa.SocketId = cpuid.SocketId;
          pa.ThreadId = cpuid.ThreadId;

          pa._brandName = cpuid.Brand;
          pa._familyId = cpuid.FamilyId;
          pa._modelId = cpuid.ModelId;
          pa._siliconStepping = cpuid.Stepping;

          result.Add((cpuid.SocketId, cpuid.CoreType, pa));
        }

        return result;
      }

      #endregion

      log?.Error($"ProcessorGroupCount = {processorGroupNum}");

      List<(uint socketId, string coreType, ProcessorAffinity instance)> packages;

      try
      {
        // Any failure here, including one rethrown by Run, is stored and rethrown after Join.
        packages = __GetProcessorInfo();
      }
      catch (Exception ex)
      {
        exception = ex;
        return;
      }

      // Socket groups are counted in order of first appearance. Every instance in one group gets
      // the same number, prefixed by its own core type, such as "P-Core_0".
      int coreId = 0;

      // group by socket and number each group
      result.AddRange(packages.GroupBy(i => i.socketId).SelectMany(group =>
      {
        List<IProcessorAffinity> instances = group.Select(i =>
        {
          i.instance.CoreId = $"{i.coreType}_{coreId}";
          return (IProcessorAffinity)i.instance;
        }).ToList();

        ++coreId;

        return instances;
      }));
    });

    t.Start();
    t.Join();

    if (exception != null)
    {
      throw exception;
    }

    result?.ForEach(i =>
    {
      if (i is ProcessorAffinity pa)
      {
        log?.Trace($"CPU info from CPUID: brand = '{pa._brandName}', " +
          $"family = {pa._familyId:X2}h, model = {pa._modelId:X2}h, " +
          $"socket = {pa.SocketId}, core = {pa.CoreId}, thread = {pa.ThreadId}");
      }
    });

    return result ?? [];
  }

  /// <summary>
  /// These hold the processor group and a single-bit mask within it; they are set during
  /// enumeration and applied by Run.
  /// </summary>
  private ushort _group;
  private ulong _mask;

  // CPUID: SocketId, CoreId, ThreadId are known at run-time from GetProcessorInfo()
  //        BrandName, FamilyId, ModelId, SiliconStepping are known at run-time from GetAllProcessorAffinities()

  // CPU brand name
  private string? _brandName;

  private uint _familyId;
  private uint _modelId;

  // CPU information
  private uint _siliconStepping;

  private static List<IProcessorAffinity>? _allProcessorAffinities = null;
  private static object _staticSync = new();
}
