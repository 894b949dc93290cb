using System;
using System.Collections;
using System.Management.Instrumentation;

namespace Torritix.Optimizer.WmiProvider
{
    /** 
     * the provider that exposes the optimizer settings service
     */
    [ManagementEntity(Name = "TorritixOptimizerService")]
    public class WmiTorritixOptimizerService
    {
        private const String INSTANCE_NAME = "TorritixOptimizerService";

        [ManagementKey]
        [ManagementProbe]
        public string Name;

        public WmiTorritixOptimizerService()
        {
            this.Name = INSTANCE_NAME;
        }

        /** 
         * used by WMI to find all instances of this entity
         */
        [ManagementEnumerator]
        public static IEnumerable EnumerateInstances()
        {
            WmiDebug.Info("WmiTorritixOptimizerService: EnumerateInstances");
            if (!WmiUtils.TorritixOptimizerServiceIsRunning())
            {
                yield break;
            }
            try
            {
                WmiUtils.SetLoadReferenceLibraryHandler();
            }
            catch (Exception e)
            {
                WmiDebug.Error("WmiTorritixOptimizerService: EnumerateInstances: Exception " + e.Message);
            }
            WmiTorritixOptimizerService instance = new WmiTorritixOptimizerService();
            yield return instance;
        }

        /** 
         * called by the WMI runtime when you call GetInstance from powershell
         */
        [ManagementBind]
        public WmiTorritixOptimizerService(string name)
        {
            WmiDebug.Info("WmiTorritixOptimizerService: bind by name " + name);
            if (name != INSTANCE_NAME)
            {
                WmiDebug.Error("WmiTorritixOptimizerService: invalid name $" + name);
                throw new InstanceNotFoundException();
            }
            this.Name = name;
        }

        /** 
         * used by WMI to perform the set operation on a TorritixOptimizerService instance
         */
        [ManagementTask]
        public void SetAttribute(string AttributeName, string Value, out int Status)
        {
            WmiAttribute? attr = null;
            WmiDebug.Info("WmiTorritixOptimizerService: SetAttribute: Set " + AttributeName + " to " + Value);
            if (AttributeName == null)
            {
                WmiDebug.Error("WmiTorritixOptimizerService: SetAttribute: null attr name");
                throw new InstanceNotFoundException("Attribute name is null");
            }
            try
            {
                WmiDebug.Info("WmiTorritixOptimizerService: SetAttribute: Get " + AttributeName);
                attr = WmiTorritixOptimizerClient.GetAttributeByName(AttributeName);
            }
            catch (Exception e)
            {

                WmiDebug.Error("WmiTorritixOptimizerService: SetAttribute: could not find attr " + AttributeName);
                throw new InstanceNotFoundException("Exception: " + e.Message);
            }
            if (attr == null)
            {
                WmiDebug.Error("WmiTorritixOptimizerService: SetAttribute: could not find attr " + AttributeName);
                throw new InstanceNotFoundException();
            }
            if (attr.ReadOnly)
            {
                WmiDebug.Error("WmiTorritixOptimizerService: SetAttribute: cannot change read only attr " + AttributeName);
                Status = (int)WmiSetAttributeStatus.Not_Supported;
                return;
            }
            if (attr.IsLocked)
            {
                WmiDebug.Error("WmiTorritixOptimizerService: SetAttribute: cannot change locked attr " + AttributeName);
                Status = (int)WmiSetAttributeStatus.Not_Supported;
                return;
            }
            try
            {
                WmiDebug.Info("WmiTorritixOptimizerService: SetAttribute: Set " + AttributeName + " to " + Value);
                Status = (int)WmiTorritixOptimizerClient.SetAttributeValue(AttributeName, Value);
                WmiDebug.Info(
                    String.Format("WmiTorritixOptimizerService: SetAttribute: Set {0} to {1} returned {2}", AttributeName, Value, Status));
            }
            catch (Exception e)
            {

                WmiDebug.Error("WmiTorritixOptimizerService: SetAttribute: Exception " + e.Message);
                Status = (int)WmiSetAttributeStatus.Failed;
            }
        }

        /** 
         * used by WMI to perform the lock attribute operation on a TorritixOptimizerService instance
         */
        [ManagementTask]
        public void LockAttribute(string AttributeName, bool Locked, out int Status)
        {
            WmiAttribute? attr = null;
            WmiDebug.Info(String.Format("WmiTorritixOptimizerService: LockAttribute: Set locked {0} to {1}", AttributeName, Locked));
            if (AttributeName == null)
            {
                WmiDebug.Error("WmiTorritixOptimizerService: LockAttribute: null attr name");
                throw new InstanceNotFoundException("Attribute name is null");
            }
            try
            {
                WmiDebug.Info("WmiTorritixOptimizerService: LockAttribute: Get " + AttributeName);
                attr = WmiTorritixOptimizerClient.GetAttributeByName(AttributeName);
            }
            catch (Exception e)
            {
                WmiDebug.Error("WmiTorritixOptimizerService: LockAttribute: exception " + e.Message);
                throw new InstanceNotFoundException();
            }
            if (attr == null)
            {
                WmiDebug.Error("WmiTorritixOptimizerService: LockAttribute: could not find attr " + AttributeName);
                throw new InstanceNotFoundException();
            }
            try
            {
                WmiDebug.Info(String.Format("WmiTorritixOptimizerService: LockAttribute: Set {0} locked to {1}", AttributeName, Locked));
                Status = (int)WmiTorritixOptimizerClient.LockAttribute(AttributeName, Locked);
                WmiDebug.Info(
                    String.Format("WmiTorritixOptimizerService: LockAttribute: Set {0} locked to {1} returned {2}", AttributeName, Locked,
                    Status));
            }
            catch (Exception e)
            {
                WmiDebug.Error(
                    "WmiTorritixOptimizerService: LockAttribute: Exception setting attr " + e.Message);
                Status = (int)WmiLockAttributeStatus.Failed;
            }
        }
    }
}
