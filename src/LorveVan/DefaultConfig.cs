using System.Collections.Generic;

namespace LorveVan
{
    /// <summary>
    /// The hard-coded configuration that the loaded layers are merged onto; used as it is when no
    /// package can be loaded.
    /// </summary>
    [System.Serializable]
    public class DefaultConfig : AppConfig
    {
        public DefaultConfig()
        {
            Groups = new List<Group>
            {
                new Group("CoreSettings", new List<Property>
                {
                    new Property("CheckForConfigFileUpdateIntervalInDays", new Value("14"))
                })
            };
        }
    }
}
