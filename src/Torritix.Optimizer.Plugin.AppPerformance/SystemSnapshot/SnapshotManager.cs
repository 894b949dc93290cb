/*
 * Captures current graphics, storage and EPP knob values into a Snapshot profile kept in the
 * profile store, and later re-applies that profile to restore them. TakeSnapshot creates the
 * profile only when none with the fixed snapshot Guid exists. Creation first reads every listed
 * knob through KnobProxy into the shared _SnapshotPolicySettings table, then builds one policy per
 * entry from the values found. ApplySnapshot loads the stored profile and runs it through
 * ProfileController.ApplyProfile. It then optionally deletes the profile and reports success,
 * reboot-required or failure as a Result.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Optimizer.Plugin.AppPerformance.KnobSettings;
using Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement;
using Torritix.Optimizer.Plugin.AppPerformance.Utility;

namespace Torritix.Optimizer.Plugin.AppPerformance.SystemSnapshot
{
    /// <summary>
    /// SnapshotManager
    /// </summary>
    internal sealed class SnapshotManager
    {
        #region Fields

        /// <summary>
        /// Same strings as PolicyFactory's knob-name constants; changing one side alone makes the
        /// two classes name different knobs.
        /// </summary>
        private const string KNOB_NAME_NVIDIA_VSYNC = "Graphics.NvidiaVSync";
        private const string KNOB_NAME_NVIDIA_PERF_MODE = "Graphics.NvidiaPerfMode";
        private const string KNOB_NAME_ATI_VSYNC = "Graphics.AtiVSync";

        private const string KNOB_NAME_SUPERFETCH = "Storage.SuperFetch";
        private const string KNOB_NAME_CACHEVMEM = "Storage.CacheVMEM";
        private const string KNOB_NAME_MEMORY_COMPRESSION = "Storage.MemoryCompression";
        private const string KNOB_NAME_PAGE_COMBINING = "Storage.PageCombining";

        private const string KNOB_NAME_POWEREPP = "System.EPP";

        private static readonly ILog _Logger =
            LogManager.GetLogger(typeof(SnapshotManager));

        private static readonly IProfileStore _ProfileStore =
            ProfileStore.Instance;

        private static readonly IProfileController _ProfileController =
            ProfileController.Instance;

        /// <summary>
        /// A null result leaves that knob's stored value unchanged in FetchSystemSettings.
        /// </summary>
        private static readonly Func<string, object> _GetKnob = KnobProxy.GetKnob;

        /// <summary>
        /// Fixed Guids let a later run find the same snapshot profile in the store. The template
        /// Guids are also reused directly as the Guids of the snapshot's policies.
        /// </summary>
        private static readonly Guid _SystemSnapShotProfileGuid = new Guid("{A3FE1A38-8F90-4968-90D0-1F29FC62DDB8}");
        private static readonly Guid _GraphicsTemplatePolicyGuid = new Guid("{0A2529C8-30FD-4E03-92AC-CE26DE654E5C}");
        private static readonly Guid _StorageTemplatePolicyGuid = new Guid("{3243289D-84A2-42FD-99E2-BE3DD8443873}");
        private static readonly Guid _SystemAndPowerTemplatePolicyGuid = new Guid("{35305494-418D-4D35-AE9E-C7ADA6F6D475}");

        // Please add policy settings and knob items here.
        private static readonly List<SnapshotPolicySetting> _SnapshotPolicySettings =
            new List<SnapshotPolicySetting>() 
            {
                new SnapshotPolicySetting()
                {
                    // Every KnobValue starts null and is filled in by FetchSystemSettings. The
                    // table is static, so values written by one fetch remain for later fetches in
                    // the same process.
                    TemplateGuid = _GraphicsTemplatePolicyGuid,
                    Type = PolicyType.Graphics,
                    Knobs = new Dictionary<string, SnapshotKnobItem>()
                    {
                        { KNOB_NAME_NVIDIA_VSYNC, new SnapshotKnobItem() { KnobName = KNOB_NAME_NVIDIA_VSYNC, KnobValue = null } } ,
                        { KNOB_NAME_NVIDIA_PERF_MODE, new SnapshotKnobItem() { KnobName = KNOB_NAME_NVIDIA_PERF_MODE, KnobValue = null } },
                        { KNOB_NAME_ATI_VSYNC, new SnapshotKnobItem() { KnobName = KNOB_NAME_ATI_VSYNC, KnobValue = null }}
                    }
                },
                new SnapshotPolicySetting()
                {
                    TemplateGuid = _StorageTemplatePolicyGuid,
                    Type = PolicyType.Storage,
                    Knobs = new Dictionary<string, SnapshotKnobItem>()
                    {
                        { KNOB_NAME_SUPERFETCH, new SnapshotKnobItem() { KnobName = KNOB_NAME_SUPERFETCH, KnobValue = null } } ,
                        { KNOB_NAME_CACHEVMEM, new SnapshotKnobItem() { KnobName = KNOB_NAME_CACHEVMEM, KnobValue = null } },
                        { KNOB_NAME_MEMORY_COMPRESSION, new SnapshotKnobItem() { KnobName = KNOB_NAME_MEMORY_COMPRESSION, KnobValue = null } },
                        { KNOB_NAME_PAGE_COMBINING, new SnapshotKnobItem() { KnobName = KNOB_NAME_PAGE_COMBINING, KnobValue = null } }
                    }
                },
                new SnapshotPolicySetting()
                {
                    TemplateGuid = _SystemAndPowerTemplatePolicyGuid,
                    Type = PolicyType.SystemAndPower,
                    Knobs = new Dictionary<string, SnapshotKnobItem>()
                    {
                        { KNOB_NAME_POWEREPP,  new SnapshotKnobItem() { KnobName = KNOB_NAME_POWEREPP, KnobValue = null } }
                    }
                }
            };
        #endregion

        #region Methods

        /// <summary>
        /// Return true if snapshot profile exists in the profile store
        /// </summary>
        /// <returns></returns>
        private static bool SnapshotExisted()
        {
            // Existence is judged only by a lookup on the fixed snapshot Guid; the profile's
            // contents are not inspected.
            Profile profile = _ProfileStore.GetProfileByGuid(_SystemSnapShotProfileGuid);
            if (profile == null)
            {
                _Logger.Info($"{nameof(SnapshotExisted)}: Cannot find System Snapshot Profile {_SystemSnapShotProfileGuid} in Profile Store");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fetch system settings from each knob.
        /// </summary>
        private static void FetchSystemSettings()
        {
            foreach (SnapshotPolicySetting policySetting in _SnapshotPolicySettings)
            {
                // Keys are copied to a list before the loop; only the KnobValue of existing items
                // is changed, never the dictionary's keys.
                List<string> knobNames = policySetting.Knobs.Keys.ToList();
                foreach (string knob in knobNames)
                {
                    object knobValue = _GetKnob(knob);
                    // A null reading is skipped rather than stored, so the item keeps whatever
                    // value it held before, which is null on the first fetch.
                    if (knobValue != null)
                    {
                        _Logger.Debug($"{nameof(FetchSystemSettings)}: {knob} is {knobValue}");
                        // Values are stored as their ToString text, which is the form later passed
                        // back as the knob value.
                        policySetting.Knobs[knob].KnobValue = knobValue.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Create System Snapshot Policies based on data in _SnapshotPolicySettings.
        /// </summary>
        private static bool CreateSnapshotPolicies()
        {
            // Live values are read before the old snapshot is removed, so the new profile reflects
            // the system at this moment.
            FetchSystemSettings();
            Profile profile = _ProfileStore.GetProfileByGuid(_SystemSnapShotProfileGuid);
            if (profile != null)
            {
                // A failed delete is only logged; creation continues regardless.
                if (_ProfileStore.DeleteProfile(profile))
                {
                    _Logger.Info($"Delete old system snapshot");
                }
                else
                {
                    _Logger.Warn($"Failed to delete old system snapshot");
                }
            }

            #region Construct Profile
            // The Snapshot type is what lets ProfileController.ApplyProfile accept this profile,
            // and Priority 1 sets its place in the per-knob profile ordering.
            Profile snapshotProfile = new Profile
            {
                Type = ProfileType.Snapshot, //default type
                Priority = 1,
                Names = new List<LocalizationItem> { new LocalizationItem(null, "Snapshot Profile") }, //Default names
                Descriptions = new List<LocalizationItem> { new LocalizationItem(null, "The snapshot profile is used for restore system settings.") }, //Default descriptions
                Guid = _SystemSnapShotProfileGuid,
                Policies = new List<Policy>(),
                PolicyGuids = new List<Guid>(),
            };
            foreach (SnapshotPolicySetting policySetting in _SnapshotPolicySettings)
            {
                snapshotProfile.PolicyGuids.Add(policySetting.TemplateGuid);

                // OwningProfile is set so that ProfileController's per-policy check, which
                // requires an owner, accepts this policy.
                Policy policy = new Policy
                {
                    OwningProfile = snapshotProfile,
                    OwningProfileType = ProfileType.Snapshot, //Snapshot Profile
                    Type = policySetting.Type,
                    Name = policySetting.Type.ToString(),
                    Guid = policySetting.TemplateGuid,
                    KnobAction = new KnobAction()
                    {
                        Set = new List<KnobActionSet>()
                    }
                };
                foreach (KeyValuePair<string, SnapshotKnobItem> knobItem in policySetting.Knobs)
                {
                    // Knobs with a null or empty captured value are left out, so restoring never
                    // writes an empty value.
                    if (!string.IsNullOrEmpty(knobItem.Value.KnobValue))
                    {
                        policy.KnobAction.Set.Add(new KnobActionSet()
                        {
                            Name = knobItem.Value.KnobName,
                            Value = knobItem.Value.KnobValue
                        });
                    }
                }

                // An empty policy is still added. On apply it yields no successes, and if every
                // policy is empty the whole apply fails.
                if (policy.KnobAction.Set.Count == 0)
                {
                    _Logger.Info($"{nameof(CreateSnapshotPolicies)}:There is no knob values in snapshot policy.");
                }

                snapshotProfile.Policies.Add(policy);
            }
            #endregion

            // The method's result is the save result alone; a failed delete earlier does not
            // change it.
            if (_ProfileStore.SaveProfile(snapshotProfile))
            {
                _Logger.Info($"Succeeded to create system snapshot profile");
                return true;
            }
            else
            {
                _Logger.Warn($"Failed to create system snapshot profile");
                return false;
            }
        }

        /// <summary>
        /// Take System Snapshot.
        /// </summary>
        public static bool TakeSnapshot()
        {
            // Short-circuits, so an existing snapshot is kept as is and not refreshed. The first
            // captured values survive until the snapshot is applied and deleted.
            return SnapshotExisted() || CreateSnapshotPolicies();
        }

        /// <summary>
        /// Apply System Snapshot.
        /// </summary>
        /// <param name="deleteSnapshot">Delete system snapshot if this param is set true.</param>
        public static Result ApplySnapshot (bool deleteSnapshot = true)
        {
            // With no snapshot there is nothing to restore, and that is reported as success with
            // state Unknown.
            if (!SnapshotExisted())
            {
                return new SuccessChangeResult(ValueSetState.Unknown);
            }

            Profile profile = _ProfileStore.GetProfileByGuid(_SystemSnapShotProfileGuid);
            // Succeeds only if at least one knob was set without an exception; partial failures
            // still count as applied.
            if (_ProfileController.ApplyProfile(profile))
            {
                _Logger.Info($"System snapshot applied");
                // Deletion happens only after a successful apply, and a failed delete is logged
                // without changing the returned Result.
                if (deleteSnapshot && _ProfileStore.DeleteProfile(profile))
                {
                    _Logger.Info($"System snapshot deleted");
                }
                else if (deleteSnapshot)
                {
                    _Logger.Warn($"Failed to delete system snapshot");
                }

                // NeedsReboot, which ApplyProfile sets when any knob reports Reboot, selects
                // RebootRequired over Unknown.
                return profile.NeedsReboot ? 
                    (Result)new SuccessChangeResult(ValueSetState.RebootRequired) : new SuccessChangeResult(ValueSetState.Unknown);
            }
            else
            {
                _Logger.Warn($"Failed to apply system snapshot");
                return new FailResult(FailCode.CommandFailed);
            }
        }
        #endregion
    }
}
