/*
 * Turns camera records into collection items for the host framework. The method marked as a
 * collection method asks the retriever for every camera, then wraps each record's data, ItemId and
 * collection time in a CollectionDatatypeItem. It returns either all items or only those matching
 * the requested ItemId. The retriever is built once per plugin instance and reused on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torritix.Client.Framework.Interfaces;
using Torritix.GalveVex.Common;
using Torritix.GalveVex.Common.Attributes;
using Torritix.GalveVex.Common.Utilities.BaseClasses;
using Torritix.GalveVex.Sdk.Common.Identifiers;

namespace Torritix.GalveVex.Plugins
{
    [DtpPlugin(Id, Name, Description)]
    public class CameraCollector : BaseCollectorPlugin
    {
        private const string Id = "{e77ef1e3-f4cd-41d2-8b15-8768c0457fdd}";
        private const string Name = "Camera Collector Plugin";
        private const string LogId = "CamColl";
        private const string Description = "Collect camera data";
        internal const string ErrorMessage = "Failure during the collection of Camera information.";
        private readonly ICameraRetriever _retriever;

        /// <summary>
        /// Main constructor for the CameraCollector class.
        /// </summary>
        /// <param name="agent">Agent running this plugin</param>
        public CameraCollector(IAgent agent)
            : base(LogId)
        {
            // The retriever is created once here and logs through the inherited _log, so its
            // failures show up under this plugin's log.
            _retriever = new CameraRetriever(_log);
        }

        [CollectionMethod()]
        private List<CollectionDatatypeItem<Datatypes.CameraInfo>> CollectCameraInfo(ItemId itemId, CancellationToken cancellationToken)
        {
            IEnumerable<CameraDataEx> cameraData = _retriever.GetAllCameraData();
            
            // A null result means no cameras, so the method returns an empty list rather than
            // failing.
            if (cameraData == null)
            {
                return new List<CollectionDatatypeItem<Datatypes.CameraInfo>>();
            }

            // A request for all items never throws, even when no cameras were found.
            if (itemId.IsAll)
            {
                return cameraData.Select(cameraInfo =>
                    new CollectionDatatypeItem<Datatypes.CameraInfo>(cameraInfo.Data,
                        cameraInfo.ItemId,
                        cameraInfo.CollectionTime)).ToList();
            }
            // Ids compared here are built by the retriever as "Webcam_" followed by the device
            // instance id.
            List<CollectionDatatypeItem<Datatypes.CameraInfo>> matchingCamera = cameraData.Where(cameraInfo => cameraInfo.ItemId == itemId)
                .Select(cameraInfo =>
                    new CollectionDatatypeItem<Datatypes.CameraInfo>(cameraInfo.Data,
                        cameraInfo.ItemId,
                        cameraInfo.CollectionTime)).ToList();
            
            // A specific id with no match is an error, unlike the all-items case, where an empty
            // result is allowed.
            if (!matchingCamera.Any())
            {
                throw new ArgumentOutOfRangeException(nameof(itemId), $"This itemId {itemId} does not exist");
            }
            
            return matchingCamera;      
        }
        
    }
}
