using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management.Instrumentation;

namespace Torritix.Optimizer.WmiProvider
{
    [ManagementEntity(Name = "EnumerationAttribute")]
    public class WmiEnumerationAttribute : WmiAttribute
    {

        [ManagementProbe]
        public override bool ReadOnly
        {
            get;
        }
        [ManagementKey]
        [ManagementProbe]
        public override string AttributeName
        {
            get;
        }
        [ManagementProbe]
        public override string DisplayNameLangCode
        {
            get;
        }
        [ManagementProbe]
        public override string DisplayName
        {
            get;
        }
        [ManagementProbe]
        public override string CurrentValue
        {
            get;
        }
        [ManagementProbe]
        public override bool IsLocked
        {
            get;
        }
        [ManagementProbe]
        public override UInt32 PossibleValueCount
        {
            get;
        }
        [ManagementProbe]
        public override string[] PossibleValues
        {
            get;
        }

        public WmiEnumerationAttribute(bool readOnly, string attrName, string langCode, string displayName, string currValue, string[] possibleValues, bool isLocked)
        {
            ReadOnly = readOnly;
            AttributeName = attrName;
            DisplayNameLangCode = langCode;
            DisplayName = displayName;
            IsLocked = isLocked;
            CurrentValue = currValue;
            PossibleValueCount = (UInt32)possibleValues.Length;
            PossibleValues = possibleValues;
        }

        /** 
       * used by WMI to find all instances of this entity
       */
        [ManagementEnumerator]
        public static IEnumerable EnumerateInstances()
        {
            // WMI provider could be loaded into our code before the assembly resolve handler is set,
            // causing it to load reference assemblies from the gac and run afoul of strong name upgrades.
            // When building a new WmiProvider, we need to load an attribute type before calling
            // WmiTorritixOptimizerClient.GetAttributes() due to lazy loading of reference assemblies.
            new WmiEnumerationAttribute("Update.State");
            WmiDebug.Info("WmiEnumerationAttribute: EnumerateInstances ---------------------------");
            if (!WmiUtils.TorritixOptimizerServiceIsRunning())
            {
                yield break;
            }
            try
            {
                WmiUtils.SetLoadReferenceLibraryHandler();
            }
            catch (Exception err)
            {
                WmiDebug.Error("WmiEnumerationAttribute: Exception " + err.Message);
            }
            List<WmiAttribute>? attrs = WmiTorritixOptimizerClient.GetAttributes();
            if (attrs == null)
            {
                yield break;
            }
            foreach (WmiAttribute attr in attrs)
            {
                if (attr is WmiEnumerationAttribute enAttr) {
                    yield return enAttr;
                }
            }
        }

        /** 
         * called by the WMI runtime when you call GetInstance from powershell
         */
        [ManagementBind]
        public WmiEnumerationAttribute(string AttributeName)
        {
            if (AttributeName == null)
            {
                WmiDebug.Error("WmiEnumerationAttribute: null attr name");
                throw new InstanceNotFoundException();
            }
            try
            {
                // WMI provider could be loaded into our code before the assembly resolve handler is set,
                // causing it to load reference assemblies from the gac and run afoul of strong name upgrades.
                // When building a new WmiProvider, we need to load an attribute type before calling
                // WmiTorritixOptimizerClient.GetAttributes() due to lazy loading of reference assemblies.
                WmiUtils.SetLoadReferenceLibraryHandler();

                WmiDebug.Info("WmiEnumerationAttribute: bind by attr name " + AttributeName);
                WmiEnumerationAttribute? attr = WmiTorritixOptimizerClient.GetAttributeByName(AttributeName) as WmiEnumerationAttribute;
                if (attr != null)
                {
                    this.ReadOnly = attr.ReadOnly;
                    this.PossibleValues = attr.PossibleValues;
                    this.PossibleValueCount = (UInt32)attr.PossibleValues.Length;
                    this.AttributeName = attr.AttributeName;
                    this.CurrentValue = attr.CurrentValue;
                    this.DisplayName = attr.DisplayName;
                    this.DisplayNameLangCode = attr.DisplayNameLangCode;
                    this.IsLocked = attr.IsLocked;
                }
                else
                {
                    WmiDebug.Error("WmiEnumerationAttribute: could not find DO attr " + AttributeName);
                    throw new InstanceNotFoundException();
                }
            }
            catch (Exception exc)
            {
                WmiDebug.Error("WmiEnumerationAttribute: Exception " + exc.Message);
                throw new InstanceNotFoundException();
            }
        }

    }
}
