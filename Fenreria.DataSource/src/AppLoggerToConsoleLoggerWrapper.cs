/*
 * Adapts IAppLogger to IConsoleLogger: the four plain levels pass the message to the IAppLogger
 * method of the same level, and the ConsoleOnly variants have empty bodies.
 */
using System;
using EvsaLix.Diagnostics;
using Fenreria.Interfaces.ConsoleService;

namespace Fenreria.DataSource;
internal class AppLoggerToConsoleLoggerWrapper : IConsoleLogger
{
	private readonly IAppLogger _appLogger;
	public AppLoggerToConsoleLoggerWrapper(IAppLogger appLogger)
	{
		_appLogger = appLogger;
	}
	public void Error(string message)
	{
		// An empty argument array is passed, so the message goes through with no format arguments.
		_appLogger.Error(message, Array.Empty<object>());
	}
	public void Information(string message)
	{
		_appLogger.Information(message, Array.Empty<object>());
	}
	public void Warning(string message)
	{
		_appLogger.Warning(message, Array.Empty<object>());
	}
	public void Debug(string message)
	{
		_appLogger.Debug(message, Array.Empty<object>());
	}
	public void DebugConsoleOnly(string message)
	{
	}
	public void ErrorConsoleOnly(string message)
	{
	}
	public void WarningConsoleOnly(string message)
	{
	}
	public void InformationConsoleOnly(string message)
	{
	}
}
