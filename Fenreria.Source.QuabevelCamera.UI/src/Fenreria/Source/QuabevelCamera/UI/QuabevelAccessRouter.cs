/*
 * Each subscriber creates its own instance, hooks the events it needs and registers it as a
 * callback; QuabevelCaptureUI, for one, listens on CaptureOnChange only. An event with no
 * subscriber is skipped, so change kinds nobody hooked have no effect. Each instance carries its
 * own identity through UniqueKey and ClientName.
 */
#region includes

using System.Diagnostics.CodeAnalysis;
using Fenreria.Interfaces.Events;
using Fenreria.Interfaces.Quabevel;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

#endregion

namespace Fenreria.Source.QuabevelCamera.UI
{
	/// <summary>
	/// Relays server-side change notifications to the IQuabevelAccessChange events; each
	/// XxxOnChanged method raises the matching XxxOnChange event with the sender it received.
	/// </summary>
	public class QuabevelAccessRouter : SingletonRefObject, IQuabevelAccessChange
	{
		private string _uniqueKey;
		private string _clientName;

		/// <summary>
		/// The name is kept as given, while the key is a fresh GUID, so two routers built with the
		/// same name still differ by UniqueKey.
		/// </summary>
		public QuabevelAccessRouter(string name)
		{
			_clientName = name;
			_uniqueKey = System.Guid.NewGuid().ToString();
		}

		[SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Called by Route()")]
		public void FrameFormatOnChanged(object sender)
		{
			// The null-conditional call makes a change with no subscriber a no-op instead of a
			// NullReferenceException.
			FrameFormatOnChange?.Invoke(sender);
		}

		[SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Called by Route()")]
		public void FrameRateOnChanged(object sender)
		{
			FrameRateOnChange?.Invoke(sender);
		}

		[SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Called by Route()")]
		public void EGBOnChanged(object sender)
		{
			EGBOnChange?.Invoke(sender);
		}

		[SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Called by Route()")]
		public void TriggerOnChanged(object sender)
		{
			TriggerOnChange?.Invoke(sender);
		}

		[SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Called by Route()")]
		public void CaptureOnChanged(object sender)
		{
			CaptureOnChange?.Invoke(sender);
		}

		[SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Called by Route()")]
		public void LucamInfoOnChanged(object sender)
		{
			LucamInfoOnChange?.Invoke(sender);
		}

		[SuppressMessage("ReSharper", "UnusedMember.Local", Justification = "Called by Route()")]
		public void LucamFWInfoOnChanged(object sender)
		{
			LucamFWInfoOnChange?.Invoke(sender);
		}
		#region IQuabevelAccessChange Members

		/// <summary>
		/// Each event carries only the object that changed; handlers cast it to the interface they
		/// expect.
		/// </summary>
		public event Void_Object FrameFormatOnChange;

		public event Void_Object FrameRateOnChange;

		public event Void_Object EGBOnChange;

		public event Void_Object TriggerOnChange;

		public event Void_Object CaptureOnChange;

		public event Void_Object LucamInfoOnChange;

		public event Void_Object LucamFWInfoOnChange;

		#endregion


		/// <summary>
		/// Fixed for the instance's lifetime, since it is set once in the constructor.
		/// </summary>
		public string UniqueKey
		{
			get { return _uniqueKey; }
		}

		public string ClientName
		{
			get { return _clientName; }
		}
	}
}
