/*
 * Applies a profile's knob settings through KnobProxy and records which profiles last set each
 * knob and to what value. ApplyProfile walks every policy and knob action in order under one
 * static lock and counts successes and failures. It leaves the profile completed, partially
 * completed or in error. When a newly set value conflicts with the recorded one, earlier finished
 * profiles for that knob are marked conflicted. IsEnabled reads the enabled flag lazily from the
 * metadata store and caches it on the profile.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
using Torritix.Optimizer.Plugin.AppPerformance.KnobSettings;

namespace Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement
{
    /// <summary>Manages profiles</summary>
    internal sealed class ProfileController : IProfileController
    {
        #region Fields

        private static readonly ILog _Logger =
            LogManager.GetLogger(typeof(ProfileController));

        /// <summary>
        /// Static, so it serialises ApplyProfile across every ProfileController instance, even
        /// though the knob maps it guards belong to each instance.
        /// </summary>
        private static readonly Object _Locker = new Object();

        private static Boolean _IsStarted = false;
        /// <summary>
        /// Bound to KnobProxy.HasConflict and called with the knob name, the recorded value and the
        /// new value. A true result is what marks earlier profiles conflicted.
        /// </summary>
        private readonly Func<String, Object, Object, Boolean> _HasConflict =
            KnobProxy.HasConflict;

        /// <summary>
        /// Bound to KnobProxy.SetKnob. ApplyProfile passes the knob name, the value and whether the
        /// profile is a Snapshot, then branches on the returned KnobStatus.
        /// </summary>
        private readonly Func<String, Object, Boolean, KnobStatus> _SetKnob =
            KnobProxy.SetKnob;

        /// <summary>The profile store</summary>
        private readonly IProfileStore _ProfileStore;
        private readonly IProfileMetadataStore _ProfileMetadataStore;
        /// <summary>
        /// Maps a knob name to the profiles that have set it, ordered by ProfileComparer (Priority,
        /// then Guid), with one entry per Guid.
        /// </summary>
        private readonly Dictionary<String, SortedSet<Profile>> _AppliedKnobNameProfilesMap;
        /// <summary>
        /// Maps a knob name to the last value written through ApplyProfile; a new value is checked
        /// for conflict against this entry before it is overwritten.
        /// </summary>
        private readonly Dictionary<String, String> _AppliedKnobNameValueMap;

        [SuppressMessage("Microsoft.Design", "CA1003:UseGenericEventHandlerInstances", Justification = "FXCOP - pre-existing code.")]
        public event ProfileStateChangedHandler ProfileStateChangedEvent;

        /// <summary>Gets the instance.</summary>
        [ExcludeFromCodeCoverage]
        public static IProfileController Instance => Lazy.Value;

        // Creates a new instance
        [ExcludeFromCodeCoverage]
        private ProfileController() : this(ProfileMetadataStore.Instance, ProfileStore.Instance) { }

        #endregion

        #region Constructors

        /// <summary>Creates a new instance</summary>
        internal ProfileController(IProfileMetadataStore profileMetadataStore, IProfileStore profileStore)
        {
            _ProfileMetadataStore = profileMetadataStore;
            _ProfileStore = profileStore;

            _AppliedKnobNameProfilesMap = new Dictionary<String, SortedSet<Profile>>();
            _AppliedKnobNameValueMap = new Dictionary<String, String>();
        }

        #endregion

        #region Static Properties

        /// <summary>Gets a singleton instance of this class.</summary>
        [ExcludeFromCodeCoverage]
        private static Lazy<IProfileController> Lazy { get; } = new Lazy<IProfileController>(
            delegate 
            {
                return new ProfileController();
            });

        #endregion

        #region IProfileController Methods

        /// <summary>Determines whether the specified profile is enabled</summary>
        /// <returns>true if enabled</returns>
        public Boolean IsEnabled(Profile profile)
        {
            // Never enable the empty profile
            if (profile.Guid == Guid.Empty)
            {
                // Guid.Empty returns false before the metadata lookup, even if IsEnabled is
                // already set on the profile.
                return false;
            }

            // Typically this is set from the profile metadata, but allow tests to override
            if (profile.IsEnabled.HasValue)
            {
                return profile.IsEnabled.Value;
            }

            // Get from metadata
            profile.IsEnabled = _ProfileMetadataStore.GetMetadataByGuid(profile.Guid)?.State;
            // The metadata State is cached on the profile. When no metadata exists the cached
            // value stays null, this call returns false, and the next call queries the store
            // again.
            return profile.IsEnabled.GetValueOrDefault();
        }

        /// <summary>
        /// Apply profile.
        /// </summary>
        /// <param name="profile">The Profile instance to apply.</param>
        /// <returns>Return true if apply profile successfully.</returns>
        public Boolean ApplyProfile(Profile profile)
        {
            // CanBeApplied depends only on the profile being non-null and of Snapshot type, so
            // anything else is refused before the lock is taken.
            if (!CanBeApplied(profile))
            {
                return false;
            }

            lock (_Locker)
            {
                // Repeated under the lock so that the check and the apply happen inside the same
                // critical section.
                if (!CanBeApplied(profile))
                {
                    return false;
                }

                Int32 succeeded = 0;
                Int32 failed = 0;

                // Set before any knob is touched. The conflict scan below marks only Completed or
                // PartialCompleted profiles, so this profile cannot mark itself conflicted.
                profile.ExecutionState = ProfileExecutionState.Executing;
               
                foreach (Policy policy in profile.Policies)
                {
                    if (!CanBeApplied(policy))
                    {
                        continue;
                    }

                    if (policy?.KnobAction?.Set == null)
                    {
                        continue;
                    }

                    foreach (KnobActionSet knobAction in policy.KnobAction.Set)
                    {
                        try
                        {
                            // Both checks return true only for their own knob name on a profile
                            // that is not Snapshot. A skipped knob counts as neither a success nor
                            // a failure.
                            if (ShouldSkipHyperThreading(knobAction, profile.Type) || 
                                ShouldSkipCpuCores(knobAction, profile.Type))
                            {
                                _Logger.Info($"{nameof(ApplyProfile)}: Skip Knob for {knobAction.Name} in policy {policy.Guid}, profile {profile.Guid}");
                                continue;
                            }

                            // This can rewrite the KnobActionSet in place, turning a power-plan
                            // entry into EPP=Performance, so the change remains in the policy
                            // object after the call.
                            ReplacePowerPlanByEPPIfNeeded(knobAction, profile.Type);

                            KnobStatus status = _SetKnob(knobAction.Name, knobAction.Value, profile.Type == ProfileType.Snapshot);

                            // A Failed knob is counted and skipped without touching the maps, so
                            // the recorded value for that knob stays as it was.
                            if (status == KnobStatus.Failed)
                            {
                                if (ShouldLog(profile))
                                {
                                    _Logger.Error($"{nameof(ApplyProfile)}: Failed to set Knob {knobAction.Name}={knobAction.Value} in policy {policy.Guid}, profile {profile.Guid} ({profile.Process})");
                                }
                                failed++;
                                continue;
                            }
                            else if (!profile.NeedsReboot && status == KnobStatus.Reboot)
                            {
                                // Reboot still counts as a success. ApplyProfile never clears
                                // NeedsReboot, and the flag guard makes this log line appear once
                                // per profile.
                                profile.NeedsReboot = true;
                                _Logger.Info($"{nameof(ApplyProfile)}: Needs Reboot for dynamic profile {profile.Guid} Knob {knobAction.Name}");
                            }

                            succeeded++;

                            if (_AppliedKnobNameValueMap.ContainsKey(knobAction.Name))
                            {
                                // If conflict, update all applied profiles
                                if (_HasConflict(knobAction.Name, _AppliedKnobNameValueMap[knobAction.Name], knobAction.Value))
                                {
                                    foreach (Profile p in _AppliedKnobNameProfilesMap[knobAction.Name])
                                    {
                                        if (p.ExecutionState == ProfileExecutionState.ExecutionCompleted ||
                                            p.ExecutionState == ProfileExecutionState.ExecutionPartialCompleted)
                                        {
                                            p.ExecutionState = ProfileExecutionState.ExecutionConflicted;

                                            if (ShouldLog(profile))
                                            {
                                                _Logger.Info($"{nameof(ApplyProfile)}: Mark execution state of applied profile {p.Guid} as CONFLICTED because knob {knobAction.Name}={knobAction.Value} in profile {profile.Guid} conflicts with applied value {_AppliedKnobNameValueMap[knobAction.Name]}");
                                            }
                                        }
                                    }
                                }

                                // Update the applied profiles
                                _AppliedKnobNameProfilesMap[knobAction.Name].Remove(profile);
                                // SortedSet.Add ignores an item that compares equal, and
                                // ProfileComparer returns 0 for the same Guid. The old entry is
                                // therefore removed first so that this instance is stored in its
                                // place.
                                _AppliedKnobNameProfilesMap[knobAction.Name].Add(profile);
                            }
                            else
                            {
                                // First profile for this knob. The set uses ProfileComparer, so
                                // later inserts are ordered by Priority and deduplicated by Guid.
                                _AppliedKnobNameProfilesMap[knobAction.Name] = new SortedSet<Profile>(new ProfileComparer())
                                {
                                    profile
                                };
                                
                            }
                            // Written on both branches, so the map holds the value from the most
                            // recent successful set of this knob.
                            _AppliedKnobNameValueMap[knobAction.Name] = knobAction.Value;
                        }
                        catch (Exception e)
                        {
                            if (ShouldLog(profile))
                            {
                                _Logger.Error($"{nameof(ApplyProfile)}: Failed to set Knob {knobAction?.Name}={knobAction?.Value} in policy {policy.Guid}, profile {profile.Guid}", e);
                            }
                            // Any exception ends the whole apply. Knobs already set stay set and
                            // their map entries remain, but the profile is marked ExecutionError
                            // and false is returned.
                            profile.ExecutionState = ProfileExecutionState.ExecutionError;
                            return false;
                        }
                    }
                }

                // Also reached when every policy or every knob was skipped, since those paths
                // never increment succeeded.
                if (succeeded == 0)
                {
                    if (ShouldLog(profile))
                    {
                        _Logger.Error($"{nameof(ApplyProfile)}: Failed to set any Knob in profile {profile.Guid}");
                    }

                    profile.ExecutionState = ProfileExecutionState.ExecutionError;
                    return false;
                }

                // For example, 3 successes and 1 failure give ExecutionPartialCompleted, while 3
                // and 0 give ExecutionCompleted.
                profile.ExecutionState = (failed == 0) ? ProfileExecutionState.ExecutionCompleted : ProfileExecutionState.ExecutionPartialCompleted;
                profile.Retried = 0; // Resets reported errors
            }

            _Logger.Info($"{nameof(ApplyProfile)}: Profile {profile.Guid} applied with state {Enum.GetName(typeof(ProfileExecutionState), profile.ExecutionState)}");
            return true;
        }

        /// <summary>
        /// Determine whether should log or not
        /// </summary>
        private Boolean ShouldLog(Profile profile)
        {
            // A null profile or a Retried of 0 always logs; a negative Retried never logs.
            if (profile == null)
            {
                return true;
            }

            if (profile.Retried == 0)
            {
                return true;
            }

            if (profile.Retried < 0)
            {
                return false;
            }

            Int32 digits = (Int32) Math.Log10(profile.Retried);
            return (Int32)(profile.Retried % Math.Pow(10, digits + 1)) == 0;
        }

        /// <summary>
        /// Verify profile
        /// </summary>
        private Boolean CanBeApplied(Profile profile)
        {
            if (profile == null)
            {
                _Logger.Info($"{nameof(CanBeApplied)}: Cannot apply null profile");
                return false;
            }

            // Snapshot is the only accepted profile type; every other type falls through to false
            // without a log entry.
            if (profile.Type == ProfileType.Snapshot)
            {
                _Logger.Info($"{nameof(CanBeApplied)}: Apply default snapshot profile.");
                return true;
            }

            return false;
        }


        /// <summary>
        /// Requires the policy's OwningProfile to be set. A null policy or a missing owner is
        /// skipped with a warning and not counted as a failure.
        /// </summary>
        private Boolean CanBeApplied(Policy policy)
        {
            // Set the knob and monitor
            if (policy?.OwningProfile?.Type == null)
            {
                _Logger.Warn($"{nameof(CanBeApplied)}: Cannot find owning profile's type for this policy. Skip applying this policy.");
                return false;
            }

            return true;
        }

        private Boolean ShouldSkipHyperThreading(KnobActionSet set, ProfileType type)
        {
            if (set.Name?.Equals(PolicyFactory.CPUPolicyHyperThreading) != true)
            {
                return false;
            }

            // We don't skip HT knob if type matches
            return type != ProfileType.Snapshot;
        }

        private Boolean ShouldSkipCpuCores(KnobActionSet set, ProfileType type)
        {
            if (set.Name?.Equals(PolicyFactory.CPUPolicyCpuCores) != true)
            {
                return false;
            }

            // We don't skip cores knob if type matches
            return type != ProfileType.Snapshot;
        }

        // This is temporary due to legacy power plan profiles
        private void ReplacePowerPlanByEPPIfNeeded(KnobActionSet set, ProfileType type)
        {
            // Only a PowerPlan knob on a non-Snapshot profile is rewritten; Snapshot profiles keep
            // their PowerPlan value unchanged.
            if (set.Name?.Equals(PolicyFactory.SystemPolicyPowerPlan) != true)
            {
                return;
            }

            // We don't replace power plan setting if app profile type matches
            if (type == ProfileType.Snapshot)
            {
                return;
            }

            set.Name = PolicyFactory.SystemPolicyEPP;
            set.Value = EffectivePowerMode.Performance.ToString();
        }

        #endregion
    }
}
