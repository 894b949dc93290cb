using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Torritix.GalveVex.Common.Utilities
{
  /// <summary>
  /// Represents the CPUID instruction.
  ///
  /// Reference: https://learn.microsoft.com/en-us/cpp/intrinsics/cpuid-cpuidex#return-value
  ///            https://www.felixcloutier.com/x86/cpuid
  /// </summary>
  internal static class CpuId
  {
    public record CpuIdInfo(string Brand, uint FamilyId, uint ModelId, uint Stepping,
      string CoreType, uint SocketId, uint CoreId, uint ThreadId);

    /// <summary>
    /// The CpuidDelegate signature below must match the argument order this code reads. Bytes are
    /// executed as is, so any edit here must keep that order.
    /// </summary>
    private static readonly byte[] CPUID_WINDOWS_64 =
    [
      0x48, 0x89, 0x5c, 0x24, 0x08,       // mov     [rsp + 8], rbx
      0x8b, 0xc1,                         // mov     eax, ecx
      0x8b, 0xca,                         // mov     ecx, edx
      0x0f, 0xa2,                         // cpuid
      0x41, 0x89, 0x00,                   // mov     [r8], eax
      0x48, 0x8b, 0x44, 0x24, 0x28,       // mov     rax, [rsp + 40]
      0x41, 0x89, 0x19,                   // mov     [r9], ebx
      0x48, 0x8b, 0x5c, 0x24, 0x08,       // mov     rbx, [rsp + 8]
      0x89, 0x08,                         // mov     [rax], ecx
      0x48, 0x8b, 0x44, 0x24, 0x30,       // mov     rax, [rsp + 48]
      0x89, 0x10,                         // mov     [rax], edx
      0xc3,                               // ret
    ];

    private const uint CPUID_BASE = 0;
    private const uint CPUID_EXT_BASE = 0x8000_0000;

    /// <summary>
    /// Caps the number of leaves read, so a bogus maximum leaf cannot force a huge array or loop.
    /// </summary>
    private const uint _SafetyMeasure = 1024;

    private const string VENDOR_ID_INTEL = "GenuineIntel";
    private const string VENDOR_ID_AMD = "AuthenticAMD";

    /// <summary>
    /// Parameter order and types must match the registers and stack slots the machine code reads.
    /// Reordering them changes which out argument receives which register.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate bool CpuidDelegate(
      uint index, uint ecxValue,
      out uint eax, out uint ebx, out uint ecx, out uint edx);

    public static CpuIdInfo ReadProcessorInfo()
    {
      if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
      {
        throw new ArchitectureNotSupportedException($"{nameof(ReadProcessorInfo)}() only supports X64 architecture");
      }

      using MachineCode<CpuidDelegate> mc = new(CPUID_WINDOWS_64);

      mc.Delegate(CPUID_BASE, 0, out uint eax, out uint ebx, out uint ecx, out uint edx);

      // EAX of leaf 0 is the highest basic leaf. Adding 1 gives the count of leaves 0..EAX, e.g.
      // 0x16 gives 23 entries.
      uint maxOperator = Math.Min(eax + 1, _SafetyMeasure);

      // At least leaves 0 and 1 are needed, since vendor and family/model come from outputs[0] and
      // outputs[1].
      if (maxOperator <= 1)
      {
        throw new Exception("invalid CPUID data");
      }

      (uint eax, uint ebx, uint ecx, uint edx)[] outputs = new (uint eax, uint ebx, uint ecx, uint edx)[(int)maxOperator];

      for (uint i = 0; i < maxOperator; ++i)
      {
        mc.Delegate(i, 0, out outputs[i].eax, out outputs[i].ebx, out outputs[i].ecx, out outputs[i].edx);
      }

      mc.Delegate(CPUID_EXT_BASE, 0, out eax, out ebx, out ecx, out edx);

      // Count of extended leaves, e.g. a maximum of 0x8000_0008 gives 9.
      uint maxExtOperator = Math.Min(eax - CPUID_EXT_BASE + 1, _SafetyMeasure);

      // get processor vendor ID
      StringBuilder sb = new();

      // The vendor string is stored in EBX, EDX, ECX order, not EBX, ECX, EDX.
      AppendChars(sb, outputs[0].ebx);
      AppendChars(sb, outputs[0].edx);
      AppendChars(sb, outputs[0].ecx);

      string id = sb.ToString();

      // EAX: bits 20-27: extended family ID
      //      bits 16-19: extended model ID
      //      bits 8-11:  family ID
      //      bits 4-7:   model ID
      //      bits 0-3:   stepping ID
      uint eaxValue = outputs[1].eax;
      // Example: EAX 0x000906EA gives family 0 + 6 = 6, model 0x90 + 0xE = 0x9E and stepping 0xA.
      uint familyId = ((eaxValue & 0x0ff0_0000) >> 20) + ((eaxValue & 0xf00) >> 8);
      uint modelId = ((eaxValue & 0x0f_0000) >> 12) + ((eaxValue & 0xf0) >> 4);
      uint stepping = eaxValue & 0xf;

      // Leaf 1 EBX bits 24-31 hold the initial APIC ID of the processor this thread runs on.
      uint apicId = (outputs[1].ebx >> 24) & 0xff;

      string coreType = "Core";

      // assume each socket has 1 or more cores (i.e. the high-order bits are Core ID),
      // and that each core has 1 or more hyperthreads (i.e. the low-order bits are
      // Thread ID).

      // get brand name: use extended CPUID functions (if present)
      string? brand = null;

      // The brand string needs leaves 0x8000_0002 to 0x8000_0004, so the extended count must
      // exceed 4.
      if (maxExtOperator > 4)
      {
        sb.Clear();

        for (uint i = 2; i <= 4; ++i)
        {
          mc.Delegate(CPUID_EXT_BASE + i, 0, out eax, out ebx, out ecx, out edx);
          AppendChars(sb, eax);
          AppendChars(sb, ebx);
          AppendChars(sb, ecx);
          AppendChars(sb, edx);
        }

        // The brand string is NUL padded. NULs become spaces and are trimmed away.
        brand = sb.Replace((char)0, ' ').ToString().Trim();
      }

      // get apic information
      uint coreIdBits;
      uint threadIdBits;

      switch (id)
      {
        case VENDOR_ID_INTEL:

          // Leaf 1 EBX bits 16-23 hold the number of addressable logical processor IDs per
          // package.
          uint apicIdCount = (outputs[1].ebx >> 16) & 0xff;
          uint coresPerPackage = 1;

          // Leaf 4 EAX bits 26-31 hold cores per package minus one. Without leaf 4 one core is
          // assumed.
          if (maxOperator >= 4)
          {
            // Reference:
            //   - On Multi-Core Processor Identification (archive.org)
            //     https://web.archive.org/web/20130218212417/http://software.intel.com/en-us/articles/programming-for-hyper-threading-technology-processors-and-intelr-multi-core-processors/
            //   - Addendum: AP-485 Addendum: Intel Processor Identification and the CPUID Instruction, Application Note 485, May 2006, Order Number: 241618-037
            //     https://www.intel.com/content/www/us/en/content-details/778373/addendum-ap-485-addendum-intel-processor-identification-and-the-cpuid-instruction-application-note-485-may-2006.html
            coresPerPackage = ((outputs[4].eax >> 26) & 0x3f) + 1;
          }

          // Example: 16 IDs and 8 cores give 1 thread bit and 3 core bits.
          threadIdBits = Log2(apicIdCount / coresPerPackage);
          coreIdBits = Log2(coresPerPackage);

          // hybrid processors report the core type in leaf 1Ah
          if (maxOperator > 7 && ((outputs[7].edx >> 15) & 1) == 1 && maxOperator > 26)
          {
            // Leaf 7 EDX bit 15 flags a hybrid part. maxOperator > 26 ensures outputs[26] (leaf
            // 1Ah) was read.
            uint coreTypeId = (outputs[26].eax >> 24) & 0xff;

            coreType = coreTypeId switch
            {
              0x40 => "P-Core",
              0x20 => "E-Core",
              _ => "Core"
            };
          }
          break;

        case VENDOR_ID_AMD:

          // These families read leaf 0x8000_001E, so the extended count must be above 30 (0x1E).
          if (familyId == 0x17 || familyId == 0x19)
          {
            if (maxExtOperator <= 30)
            {
              throw new Exception("invalid extended CPUID data");
            }

            mc.Delegate(CPUID_EXT_BASE + 8, 0, out _, out _, out ecx, out _);
            // Leaf 0x8000_0008 ECX bits 12-15 give the APIC ID bits used for the core.
            coreIdBits = (ecx >> 12) & 0xf;

            mc.Delegate(CPUID_EXT_BASE + 0x1e, 0, out _, out ebx, out _, out _);
            // Leaf 0x8000_001E EBX bits 8-15 hold threads per core minus one.
            uint threadsPerCore = ((ebx >> 8) & 0xff) + 1;

            threadIdBits = Log2(threadsPerCore);
          }
          else
          {
            uint logicalProcessorCount = 1;

            if (maxExtOperator > 8)
            {
              mc.Delegate(CPUID_EXT_BASE + 8, 0, out eax, out ebx, out ecx, out edx);
              // ECX bits 0-7 hold the processor count minus one.
              logicalProcessorCount = (ecx & 0xff) + 1;
            }

            coreIdBits = Log2(logicalProcessorCount);
            threadIdBits = 0;
          }

          break;

        default:
          throw new CpuNotSupportedException($"CPU of vendor '{id}' is not supported");
      }

      // Example: APIC ID 13 with 3 core bits and 1 thread bit gives socket 0, core 6, thread 1.
      uint socketId = apicId >> (int)(coreIdBits + threadIdBits);
      uint coreId = (apicId >> (int)threadIdBits) - (socketId << (int)coreIdBits);
      uint threadId = apicId - (socketId << (int)(coreIdBits + threadIdBits)) - (coreId << (int)threadIdBits);

      return new CpuIdInfo(brand, familyId, modelId, stepping, coreType, socketId, coreId, threadId);

      // Bytes are taken low first, giving 4 characters per register.
      void AppendChars(StringBuilder sb, uint reg)
      {
        for (int rc = 0; rc < 32; rc += 8)
        {
          sb.Append((char)((reg >> rc) & 0xff));
        }
      }

      // number of bits needed to hold the given count of IDs
      uint Log2(ulong value)
      {
        // 0 and 1 both need 0 bits. Otherwise this rounds log2 up, e.g. 6 and 8 both give 3.
        if (value == 0)
        {
          return 0;
        }

        --value;

        uint bits = 0;

        while (value > 0)
        {
          value >>= 1;
          ++bits;
        }

        return bits;
      }
    }
  }
}
