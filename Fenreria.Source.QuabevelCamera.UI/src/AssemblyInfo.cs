using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("Fenreria.Source.QuabevelCamera.UI")]
// The ribbon panels that the main program's data source manager (060) loads for this source.
[assembly: Fenreria.TreePattern.Interfaces.NamedObject("CONTROLS_RIBBON_SOURCE", "Fenreria.Source.QuabevelCamera.UI.QuabevelCameraUI")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Fenreria, Inc.")]
[assembly: AssemblyProduct("Fenreria.Source.QuabevelCamera.UI")]
[assembly: AssemblyCopyright("Copyright © Mivelin-Fenreria, LP 2015")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("83b902aa-cbcc-4eab-ad47-b990e4a11fcf")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("6.0.0.0")]
[assembly: AssemblyFileVersion("6.0.0.0")]
