using Fenreria.TreePattern.Interfaces;

// The automation trunk, which the main program's core (004) creates from this assembly with itself as the trunk's
// core and registers with the console service's automation app manager.
[assembly: NamedObject("AUTOMATION_TRUNK", "Fenreria.Automation.AutomationBGCLT")]
