/*
 * Builds Dynamic-owned Policy objects whose KnobAction lists pair a knob name with the string
 * value to set, for system and power, graphics and storage tuning. Each factory method creates a
 * fresh Policy with a new random Guid, so repeated calls never share an identity.
 * ProfileController reads the public knob-name constants to recognise the hyper-threading,
 * core-count, power-plan and EPP knobs. SnapshotManager keeps its own copies of several of the
 * same strings.
 */
using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
using Torritix.Optimizer.Plugin.AppPerformance.KnobSettings;
using Torritix.Optimizer.Plugin.AppPerformance.Utility;

namespace Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement
{
    /// <summary>
    /// Holds no state; every member is a constant or a static method.
    /// </summary>
    internal sealed class PolicyFactory
    {
        /// <summary>
        /// Display names given to the policies built here; they are never used as knob names.
        /// </summary>
        private const string _CPUPolicyName = "CPU Optimizations";
        private const string _StoragePolicyName = "Storage Optimizations";
        private const string _SystemPolicyName = "System and Power Optimizations";
        private const string _GraphicsPolicyName = "Graphics Optimizations";

        /// <summary>
        /// Knob names follow a Category.Setting pattern and reach KnobProxy as the knob name
        /// through ProfileController. SnapshotManager repeats several of them as literals, so
        /// renaming one here also needs the matching literal there changed.
        /// </summary>
        public const string CPUPolicyHyperThreading = @"Processor.HyperThreading";
        public const string CPUPolicyCpuCores = @"Processor.CpuCores";
        public const string CPUPolicyNUMA = @"Processor.NUMA";
        public const string CPUPolicyTurboBoost = @"Processor.TurboBoost";

        public const string SystemPolicyEPP = @"System.EPP";
        public const string SystemPolicyPowerPlan = @"System.PowerPlan";
        public const string SystemPolicyProcessPriority = @"System.ProcessPriority";

        public const string GraphicsPolicyNvidiaVSync = @"Graphics.NvidiaVSync";
        public const string GraphicsPolicyNvidiaPerfMode = @"Graphics.NvidiaPerfMode";
        public const string GraphicsPolicyAtiVSync = @"Graphics.AtiVSync";

        public const string StoragePolicySuperFetch = @"Storage.SuperFetch";
        public const string StoragePolicyCacheVMEM = @"Storage.CacheVMEM";
        public const string StoragePolicyMemoryCompression = @"Storage.MemoryCompression";
        public const string StoragePolicyPageCombining = @"Storage.PageCombining";

        /// <summary>
        /// Raises the given process's priority and sets EPP to Performance. For processName "game"
        /// the priority knob value becomes "game:high"; a null processName yields ":high" because
        /// string concatenation treats null as empty.
        /// </summary>
        public static Policy GetSystemAndPowerPolicy(String processName)
        {
            //Construct policy  
            Policy policy = new Policy
            {
                OwningProfileType = ProfileType.Dynamic, //Dynamic Profile
                Name = _SystemPolicyName,
                Guid = Guid.NewGuid(),
                Type = PolicyType.SystemAndPower
            };

            #region KnobAction 
            policy.KnobAction = new KnobAction { Set = new List<KnobActionSet>() };

            policy.KnobAction.Set.Add(
                new KnobActionSet
                {
                    Name = SystemPolicyProcessPriority,
                    Value = processName + ":high"
                });

            // Turbo mode == Performance EPP.
            policy.KnobAction.Set.Add(
                new KnobActionSet
                {
                    Name = SystemPolicyEPP,
                    Value = EffectivePowerMode.Performance.ToString()
                });
            #endregion

            return policy;
        }

        /// <summary>
        /// Adds exactly two knob actions, both with the value "OFF": Nvidia VSync first, then ATI
        /// VSync.
        /// </summary>
        public static Policy GetGraphicsPolicy()
        {
            //Construct policy  
            Policy policy = new Policy
            {
                OwningProfileType = ProfileType.Dynamic, //Dynamic Profile
                Name = _GraphicsPolicyName,
                Guid = Guid.NewGuid(),
                Type = PolicyType.Graphics
            };

            #region KnobAction  
            policy.KnobAction = new KnobAction { Set = new List<KnobActionSet>() };

            policy.KnobAction.Set.Add(
                new KnobActionSet
                {
                    Name = GraphicsPolicyNvidiaVSync,
                    Value = @"OFF"
                });

            policy.KnobAction.Set.Add(
                new KnobActionSet
                {
                    Name = GraphicsPolicyAtiVSync,
                    Value = @"OFF"
                });

            #endregion

            return policy;
        }

        /// <summary>
        /// Each argument is tri-state: -1 leaves that knob out of the policy, 0 sets it "Disabled",
        /// and any other value sets "Enabled". For example, (1, -1, 0, 7) gives SuperFetch Enabled,
        /// MemoryCompression Disabled and PageCombining Enabled, with no CacheVMEM entry. Four -1
        /// arguments return a policy with an empty Set.
        /// </summary>
        public static Policy GetStoragePolicy(int superfetch,
            int cacheVMEM,
            int memoryCompression,
            int pageCombining)
        {
            //Construct policy  
            Policy policy = new Policy
            {
                OwningProfileType = ProfileType.Dynamic, //Dynamic Profile
                Name = _StoragePolicyName,
                Guid = Guid.NewGuid(),
                Type = PolicyType.Storage,
                KnobAction = new KnobAction { Set = new List<KnobActionSet>() }
            };

            #region KnobAction  

            // Knobs are appended in a fixed order (SuperFetch, CacheVMEM, MemoryCompression,
            // PageCombining), and ApplyProfile walks Set in that same order.
            if (superfetch != -1)
            {
                policy.KnobAction.Set.Add(
                    new KnobActionSet
                    {
                        Name = StoragePolicySuperFetch,
                        Value = superfetch != 0 ? @"Enabled" : @"Disabled"
                    });
            }

            if (cacheVMEM != -1)
            {
                policy.KnobAction.Set.Add(
                    new KnobActionSet
                    {
                        Name = StoragePolicyCacheVMEM,
                        Value = cacheVMEM != 0 ? @"Enabled" : @"Disabled"
                    });
            }

            if (memoryCompression != -1)
            {
                policy.KnobAction.Set.Add(
                    new KnobActionSet
                    {
                        Name = StoragePolicyMemoryCompression,
                        Value = memoryCompression != 0 ? @"Enabled" : @"Disabled"
                    });
            }

            if (pageCombining != -1)
            {
                policy.KnobAction.Set.Add(
                    new KnobActionSet
                    {
                        Name = StoragePolicyPageCombining,
                        Value = pageCombining != 0 ? @"Enabled" : @"Disabled"
                    });
            }
            #endregion

            return policy;
        }
    }
}
