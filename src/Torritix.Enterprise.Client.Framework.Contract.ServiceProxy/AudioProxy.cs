/*
 * Forwards every call on the Audio contract to a callee object, wrapping each one between
 * BeforeMethod and AfterMethod of the Proxy base class. Every method follows one pattern: it
 * resolves the contract method's MethodInfo once into a static field, opens a scope with it, and
 * calls the callee. It then closes the scope in a finally block. Arguments and return values pass
 * through unchanged, and the proxy adds no checks of its own. OnUserAction and GetPluginState are
 * reached by casting the callee to IContract, while the rest are called directly on IAudio.
 */
#pragma warning disable
namespace Torritix.Enterprise.Client.Framework.Contract.ServiceProxy
{
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using System.Runtime.CompilerServices;
	using global::Serialize.Linq.Serializers;
	using global::Serialize.Linq.Nodes;

	/// <summary>
	/// Unlike AppPerformanceProxy this class does not implement IDtpCallback, so only IAudio and
	/// IContract members can be called through it.
	/// </summary>
	internal sealed class AudioProxy : Proxy<global::Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio>, global::Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio, IContract
	{
		/// <summary>
		/// Adds no state of its own; the three arguments go straight to the Proxy base constructor.
		/// </summary>
		public AudioProxy(Type callerContractType, global::Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio calleeContract, Action<Type> activateCallee) : base(callerContractType, calleeContract, activateCallee) { }


		#region GetAudioSupportedFeaturesList Interface Method
		/// <summary>
		/// Each cached MethodInfo field here is static and private to AudioProxy, so the first call
		/// on any instance fills it and every later instance reuses it.
		/// </summary>
		private static MethodInfo _GetAudioSupportedFeaturesList11643536;


		/// <summary>
		/// Audio Get Supported Features List
		/// </summary>
		/// <returns>Return Get Supported Features List</returns>
		public System.String[] GetAudioSupportedFeaturesList()
		{
			// Called without a Type array because GetAudioSupportedFeaturesList has no parameters.
			if( _GetAudioSupportedFeaturesList11643536 == null )
				_GetAudioSupportedFeaturesList11643536 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio), nameof(CalleeContract.GetAudioSupportedFeaturesList));
			
			var scope = BeforeMethod(_GetAudioSupportedFeaturesList11643536);
			try
			{
				// The string array from the callee is returned directly; whether it is null or
				// empty is decided by the callee alone.
				return CalleeContract.GetAudioSupportedFeaturesList();
			}
			finally
			{
				AfterMethod(scope);
			}
		}
		#endregion


		#region IsAudioDriverCurrent Interface Method
		private static MethodInfo _IsAudioDriverCurrent45422998;


		/// <summary>
		/// Audio 
		/// </summary>
		/// <returns>Return Bool value</returns>
		public Boolean IsAudioDriverCurrent()
		{
			if( _IsAudioDriverCurrent45422998 == null )
				_IsAudioDriverCurrent45422998 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio), nameof(CalleeContract.IsAudioDriverCurrent));
			
			var scope = BeforeMethod(_IsAudioDriverCurrent45422998);
			try
			{
				// Each call asks the callee afresh; the proxy keeps no copy of the previous
				// answer.
				return CalleeContract.IsAudioDriverCurrent();
			}
			finally
			{
				AfterMethod(scope);
			}
		}
		#endregion


		#region SyncServerData Interface Method
		private static MethodInfo _SyncServerData44911183;


		/// <summary>
		/// Audio Sync Server Data
		/// For Force Sync, syncType  String value is "Force"
		/// For Normal Sync syncType  String value is "Normal"
		/// </summary>
		/// <param name="syncType">(string) </param>
		/// <returns>Return sync server  value</returns>
		public Boolean SyncServerData(System.String syncType)
		{
			// The single String type in the array describes the syncType parameter.
			if( _SyncServerData44911183 == null )
				_SyncServerData44911183 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio), nameof(CalleeContract.SyncServerData), new Type[] { typeof (System.String) });
			
			var scope = BeforeMethod(_SyncServerData44911183);
			try
			{
				// syncType is passed without checking it against the values listed above, so null,
				// an empty string or any other text reaches the callee unchanged, and the callee's
				// Boolean is returned.
				return CalleeContract.SyncServerData(syncType);
			}
			finally
			{
				AfterMethod(scope);
			}
		}
		#endregion


		#region GetMAVersion Interface Method
		private static MethodInfo _GetMAVersion57737722;


		/// <summary>
		/// Audio Get MA version
		/// </summary>
		/// <returns>Return version string value</returns>
		public System.Version GetMAVersion()
		{
			if( _GetMAVersion57737722 == null )
				_GetMAVersion57737722 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio), nameof(CalleeContract.GetMAVersion));
			
			var scope = BeforeMethod(_GetMAVersion57737722);
			try
			{
				// The Version object is returned as the callee produced it, including a null
				// result.
				return CalleeContract.GetMAVersion();
			}
			finally
			{
				AfterMethod(scope);
			}
		}
		#endregion


		#region EnrolledDeviceInfoList Interface Method
		private static MethodInfo _EnrolledDeviceInfoList27659735;


		/// <summary>
		/// Audio Get Enrolled Device List
		/// </summary>
		/// <returns>Return Enrolled devie lsit value</returns>
		public System.Collections.Generic.List<global::Torritix.Enterprise.Client.Framework.Contract.Audio.VoiceSignatureInfoData> EnrolledDeviceInfoList()
		{
			if( _EnrolledDeviceInfoList27659735 == null )
				_EnrolledDeviceInfoList27659735 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio), nameof(CalleeContract.EnrolledDeviceInfoList));
			
			var scope = BeforeMethod(_EnrolledDeviceInfoList27659735);
			try
			{
				// The list comes straight from the callee; the proxy neither filters it nor
				// replaces a null with an empty list.
				return CalleeContract.EnrolledDeviceInfoList();
			}
			finally
			{
				AfterMethod(scope);
			}
		}
		#endregion


		#region UnEnrolledDeviceInfoList Interface Method
		private static MethodInfo _UnEnrolledDeviceInfoList12469030;


		/// <summary>
		/// Audio Get UnEnrolled Device List
		/// </summary>
		/// <returns>Return UnEnrolled device list value</returns>
		public System.Collections.Generic.List<global::Torritix.Enterprise.Client.Framework.Contract.Audio.VoiceSignatureInfoData> UnEnrolledDeviceInfoList()
		{
			if( _UnEnrolledDeviceInfoList12469030 == null )
				_UnEnrolledDeviceInfoList12469030 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio), nameof(CalleeContract.UnEnrolledDeviceInfoList));
			
			var scope = BeforeMethod(_UnEnrolledDeviceInfoList12469030);
			try
			{
				// Same forwarding as EnrolledDeviceInfoList, but against this method's own cached
				// MethodInfo, so the two lookups never share a field.
				return CalleeContract.UnEnrolledDeviceInfoList();
			}
			finally
			{
				AfterMethod(scope);
			}
		}
		#endregion


		#region DeleteEnrollmentDeviceInfo Interface Method
		private static MethodInfo _DeleteEnrollmentDeviceInfo18120486;


		/// <summary>
		/// Audio Delete Enrollment Device Info 
		/// </summary>
		/// <param name="data">(VoiceSignatureInfoData) </param>
		/// <returns>Return true on success</returns>
		public Boolean DeleteEnrollmentDeviceInfo(global::Torritix.Enterprise.Client.Framework.Contract.Audio.VoiceSignatureInfoData data)
		{
			// The lookup names VoiceSignatureInfoData as the only parameter type.
			if( _DeleteEnrollmentDeviceInfo18120486 == null )
				_DeleteEnrollmentDeviceInfo18120486 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio), nameof(CalleeContract.DeleteEnrollmentDeviceInfo), new Type[] { typeof (global::Torritix.Enterprise.Client.Framework.Contract.Audio.VoiceSignatureInfoData) });
			
			var scope = BeforeMethod(_DeleteEnrollmentDeviceInfo18120486);
			try
			{
				// The cast is to the argument's declared type and has no effect; a null data
				// reaches the callee as null, and its success flag is returned.
				return CalleeContract.DeleteEnrollmentDeviceInfo(((global::Torritix.Enterprise.Client.Framework.Contract.Audio.VoiceSignatureInfoData)(data)));
			}
			finally
			{
				AfterMethod(scope);
			}
		}
		#endregion


		#region GetEnrollmentFinalResult Interface Method
		private static MethodInfo _GetEnrollmentFinalResult53061401;


		/// <summary>
		/// Audio Get GetEnrollmentFinalResult
		/// </summary>
		/// <returns>Return Enrollar result type</returns>
		public global::Torritix.Enterprise.Client.Framework.Contract.Audio.EnrollmentResult GetEnrollmentFinalResult()
		{
			if( _GetEnrollmentFinalResult53061401 == null )
				_GetEnrollmentFinalResult53061401 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio), nameof(CalleeContract.GetEnrollmentFinalResult));
			
			var scope = BeforeMethod(_GetEnrollmentFinalResult53061401);
			try
			{
				// The EnrollmentResult is returned without inspection; the proxy does not relate
				// it to any earlier recording call.
				return CalleeContract.GetEnrollmentFinalResult();
			}
			finally
			{
				AfterMethod(scope);
			}
		}
		#endregion


		#region SetEnrollmentDeviceInfo Interface Method
		private static MethodInfo _SetEnrollmentDeviceInfo108606;


		/// <summary>
		/// Audio Set Enrollment Device Info 
		/// </summary>
		/// <param name="data">(VoiceSignatureInfoData) </param>
		/// <returns>Return true on success</returns>
		public Boolean SetEnrollmentDeviceInfo(global::Torritix.Enterprise.Client.Framework.Contract.Audio.VoiceSignatureInfoData data)
		{
			if( _SetEnrollmentDeviceInfo108606 == null )
				_SetEnrollmentDeviceInfo108606 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio), nameof(CalleeContract.SetEnrollmentDeviceInfo), new Type[] { typeof (global::Torritix.Enterprise.Client.Framework.Contract.Audio.VoiceSignatureInfoData) });
			
			var scope = BeforeMethod(_SetEnrollmentDeviceInfo108606);
			try
			{
				// Same pattern as DeleteEnrollmentDeviceInfo, with its own static cache, and the
				// callee's success flag is returned unchanged.
				return CalleeContract.SetEnrollmentDeviceInfo(((global::Torritix.Enterprise.Client.Framework.Contract.Audio.VoiceSignatureInfoData)(data)));
			}
			finally
			{
				AfterMethod(scope);
			}
		}
		#endregion


		#region StartSoloModeRecording Interface Method
		private static MethodInfo _StartSoloModeRecording44070869;


		/// <summary>
		/// Audio Start Solo Mode Recording 
		/// </summary>
		/// <param name="step">(EnrollmentStep)the specific enrollment step</param>
		/// <param name="duration">(Timespan) the recording duration</param>
		/// <returns>Return true on success</returns>
		public Boolean StartSoloModeRecording(global::Torritix.Enterprise.Client.Framework.Contract.Audio.EnrollmentStep step, System.TimeSpan duration)
		{
			// The Type array lists EnrollmentStep then TimeSpan, in the same order as the
			// parameters; the order must match the interface signature for the lookup to describe
			// this method.
			if( _StartSoloModeRecording44070869 == null )
				_StartSoloModeRecording44070869 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio), nameof(CalleeContract.StartSoloModeRecording), new Type[] { typeof (global::Torritix.Enterprise.Client.Framework.Contract.Audio.EnrollmentStep), typeof (System.TimeSpan) });
			
			var scope = BeforeMethod(_StartSoloModeRecording44070869);
			try
			{
				// Both arguments are forwarded in order, and a zero or negative duration is not
				// rejected here.
				return CalleeContract.StartSoloModeRecording(((global::Torritix.Enterprise.Client.Framework.Contract.Audio.EnrollmentStep)(step)), ((System.TimeSpan)(duration)));
			}
			finally
			{
				AfterMethod(scope);
			}
		}
		#endregion


		#region StopSoloModeRecording Interface Method
		private static MethodInfo _StopSoloModeRecording44503838;


		/// <summary>
		/// Audio Stop Solo Mode Recording 
		/// </summary>
		/// <param name="step">(EnrollmentStep)the specific enrollment step</param>
		/// <returns>Return true on success</returns>
		public Boolean StopSoloModeRecording(global::Torritix.Enterprise.Client.Framework.Contract.Audio.EnrollmentStep step)
		{
			if( _StopSoloModeRecording44503838 == null )
				_StopSoloModeRecording44503838 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio), nameof(CalleeContract.StopSoloModeRecording), new Type[] { typeof (global::Torritix.Enterprise.Client.Framework.Contract.Audio.EnrollmentStep) });
			
			var scope = BeforeMethod(_StopSoloModeRecording44503838);
			try
			{
				// The proxy keeps no record of whether StartSoloModeRecording was called first;
				// start, stop and result calls are forwarded in whatever order they arrive.
				return CalleeContract.StopSoloModeRecording(((global::Torritix.Enterprise.Client.Framework.Contract.Audio.EnrollmentStep)(step)));
			}
			finally
			{
				AfterMethod(scope);
			}
		}
		#endregion


		#region IsSoloModeRecording Interface Method
		private static MethodInfo _IsSoloModeRecording1081176;


		/// <summary>
		/// Audio Is Solo Mode Recording
		/// </summary>
		/// <returns>Return true on success</returns>
		public Boolean IsSoloModeRecording()
		{
			if( _IsSoloModeRecording1081176 == null )
				_IsSoloModeRecording1081176 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio), nameof(CalleeContract.IsSoloModeRecording));
			
			var scope = BeforeMethod(_IsSoloModeRecording1081176);
			try
			{
				// Returns the callee's current flag; nothing is remembered between calls.
				return CalleeContract.IsSoloModeRecording();
			}
			finally
			{
				AfterMethod(scope);
			}
		}
		#endregion


		#region GetSoloModeRecordingResult Interface Method
		private static MethodInfo _GetSoloModeRecordingResult969157;


		/// <summary>
		/// Audio  Get Solo Mode Recording Result
		/// </summary>
		/// <returns>Return EnrollmentResult type</returns>
		public global::Torritix.Enterprise.Client.Framework.Contract.Audio.EnrollmentResult GetSoloModeRecordingResult()
		{
			if( _GetSoloModeRecordingResult969157 == null )
				_GetSoloModeRecordingResult969157 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio), nameof(CalleeContract.GetSoloModeRecordingResult));
			
			var scope = BeforeMethod(_GetSoloModeRecordingResult969157);
			try
			{
				// The recording result is forwarded as is, even if no recording was started
				// through this proxy.
				return CalleeContract.GetSoloModeRecordingResult();
			}
			finally
			{
				AfterMethod(scope);
			}
		}
		#endregion


		#region OnUserAction Interface Method
		private static MethodInfo _OnUserAction50857892;


		/// <summary>
		/// Audio Click on user actionevent
		/// </summary>
		/// <param name="actionInfo">(ActionInfo) The action information from user performed action for Audio.</param>
		public void OnUserAction(global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo actionInfo)
		{
			// Looked up by the string "OnUserAction" on the IAudio type; the field shares its name
			// with one in AppPerformanceProxy but is a separate static of this class.
			if( _OnUserAction50857892 == null )
				_OnUserAction50857892 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio), "OnUserAction", new Type[] { typeof (global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo) });
			
			var scope = BeforeMethod(_OnUserAction50857892);
			// The callee is cast to IContract to call OnUserAction; the argument passes through
			// unchanged.
			try
			{
				((IContract)CalleeContract).OnUserAction(((global::Torritix.Enterprise.Client.Framework.Contract.Toast.ActionInfo)(actionInfo)));
			}
			finally
			{
				// AfterMethod receives the same scope even when the callee's user action handler
				// throws.
				AfterMethod(scope);
			}
		}
		#endregion


		#region GetPluginState Interface Method
		private static MethodInfo _GetPluginState62084661;


		/// <summary>
		/// Audio Get Plugin State
		/// </summary>
		/// <returns>Return Plugin state info type</returns>
		public global::Torritix.Enterprise.Client.Framework.Contract.Common.PluginStateInfo GetPluginState()
		{
			if( _GetPluginState62084661 == null )
				_GetPluginState62084661 = GetMethodInfo(typeof(global::Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio), "GetPluginState");
			
			var scope = BeforeMethod(_GetPluginState62084661);
			try
			{
				// GetPluginState also goes through the IContract cast, and its PluginStateInfo is
				// returned untouched.
				return ((IContract)CalleeContract).GetPluginState();
			}
			finally
			{
				// Once the try is entered, the scope from BeforeMethod always reaches AfterMethod,
				// for normal returns and exceptions alike.
				AfterMethod(scope);
			}
		}
		#endregion


	}
}
#pragma warning restore
