using System;
using System.Linq;
using Torritix.Optimizer.Plugin.AppPerformance.ProfileManagement;
using Xunit;

namespace Torritix.Optimizer.Plugin.AppPerformance.Tests
{
    public sealed class ProfileRulesTests
    {
        [Fact]
        public void ProfilesRankByPriorityAndAreKnownByTheirGuid()
        {
            var comparer = new ProfileComparer();
            var first = new Profile { Guid = Guid.NewGuid(), Priority = 1 };
            var sameGuid = new Profile { Guid = first.Guid, Priority = 9 };
            var second = new Profile { Guid = Guid.NewGuid(), Priority = 2 };
            var tie = new Profile { Guid = Guid.NewGuid(), Priority = 2 };

            Assert.Equal((0, -1, 1), (comparer.Compare(first, sameGuid), comparer.Compare(first, second), comparer.Compare(second, first)));
            // Two profiles of one priority never compare equal, and compare opposite ways in
            // either order; so does a null profile.
            Assert.NotEqual(0, comparer.Compare(second, tie));
            Assert.Equal(-comparer.Compare(second, tie), comparer.Compare(tie, second));
            Assert.Equal((-1, 1), (comparer.Compare(null, first), comparer.Compare(first, null)));
            Assert.True(comparer.Equals(first, sameGuid));
            Assert.False(comparer.Equals(second, tie));
            Assert.Equal(comparer.GetHashCode(first), comparer.GetHashCode(sameGuid));
        }

        [Fact]
        public void TheFactorysPoliciesSetTheirKnobsOnlyThroughAnOwningSnapshot()
        {
            var system = PolicyFactory.GetSystemAndPowerPolicy("game.exe");
            Assert.Equal(new[] { ("System.ProcessPriority", "game.exe:high"), ("System.EPP", "Performance") }, system.KnobAction.Set.Select(set => (set.Name, set.Value)));
            Assert.Equal((PolicyType.SystemAndPower, ProfileType.Dynamic, (Profile)null), (system.Type, system.OwningProfileType, system.OwningProfile));
            Assert.NotEqual(system.Guid, PolicyFactory.GetSystemAndPowerPolicy("game.exe").Guid);
            Assert.Equal(new[] { ("Graphics.NvidiaVSync", "OFF"), ("Graphics.AtiVSync", "OFF") }, PolicyFactory.GetGraphicsPolicy().KnobAction.Set.Select(set => (set.Name, set.Value)));

            // -1 leaves a knob out, 0 disables it, anything else enables it.
            Assert.Equal(new[] { ("Storage.SuperFetch", "Enabled"), ("Storage.MemoryCompression", "Disabled"), ("Storage.PageCombining", "Enabled") },
                PolicyFactory.GetStoragePolicy(1, -1, 0, 5).KnobAction.Set.Select(set => (set.Name, set.Value)));
            Assert.Empty(PolicyFactory.GetStoragePolicy(-1, -1, -1, -1).KnobAction.Set);

            // The controller applies only snapshots, and skips a policy no profile owns.
            var controller = new ProfileController(null, null);
            var dynamicProfile = new Profile { Guid = Guid.NewGuid(), Type = ProfileType.Dynamic, Policies = { PolicyFactory.GetGraphicsPolicy() } };
            dynamicProfile.Policies[0].OwningProfile = dynamicProfile;
            var snapshot = new Profile { Guid = Guid.NewGuid(), Type = ProfileType.Snapshot, Policies = { PolicyFactory.GetGraphicsPolicy() } };
            Assert.False(controller.ApplyProfile(dynamicProfile));
            Assert.False(controller.ApplyProfile(snapshot));
            Assert.Equal((ProfileExecutionState.NotExecuting, ProfileExecutionState.ExecutionError), (dynamicProfile.ExecutionState, snapshot.ExecutionState));
        }
    }
}
