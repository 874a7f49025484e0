/*
 * Defines the contract for the top-level application object. It combines six base interfaces,
 * among them IMVCManager for setup type and GUI loading, and IDisposable, so its owner must
 * dispose it. On top of those it exposes the ribbon, source, frame-selection and display UI
 * collections, plus settings, layout and factory-tab access.
 */
using System.Collections.Generic;
using System.Windows;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.DataSourceManager;
using Fenreria.TreePattern.Interfaces;
using EvsaLix.Application;
using Fenreria.Interfaces.Setup;
using System;

namespace Fenreria.Interfaces.Applications
{
	public interface IBeamGage : ICoreLogicTrunk, ISupportInterfaceX, ISupportGetInterfaceX, ISupportServerChange, IMVCManager, IDisposable
	{
		void AddPrimaryDockSite(Object o);
		ISourceSelectConnect SourceSelectConnect { get; }
		ISourceStartStop SourceStartStop { get; }

		/// <summary>
		/// The layout travels as a string: SetLayout hands one to handlers, and GetLayout returns
		/// one. For a multicast GetLayout, invoking the event yields only the last handler's
		/// result.
		/// </summary>
		event Events.Void_String SetLayout;
		event Events.String_Void GetLayout;

		List<IRibbonDockUI> RibbonDockUIs { get; }
        IRibbonDockUI SourceRibbonDockUI { get; }
        List<UIElement> SourceControls { get; }
        List<UIElement> FrameSelectionControls { get; }
        List<UIElement> BeamDisplayElements { get; }
        List<UIElement> QatButtons { get; }
        IApplicationInfo ApplicationInfo { get; }
        ISettingsHelper SettingsHelper { get; }
        bool ProtectUserInterface { get; set; }
        bool EnglishMode { get; set; }
        IRibbonDockUI FactoryTab { get; }
        bool FactoryOpen { get; }
        UIElement DockWindow { get; set; }
		bool ShowGui { get; }
    }
}
