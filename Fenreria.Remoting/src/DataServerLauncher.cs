/*
 * Finds Fenreria.DataServer.exe under the product root registered for the request's prefix and
 * version, then asks one DataServerProcessHandler for a running instance up to five times. Each
 * try uses a fresh unique port name from the injected channel builder. The first try that does not
 * throw returns the handler; any exception is logged and the next name is tried. After five
 * failures InvalidDataSourceException is thrown.
 */
using System;
using System.IO;
using Fenreria.Interfaces.ConsoleService;

namespace Fenreria.Remoting
{
  public sealed class DataServerLauncher
  {
    private const int MAX_DATASERVER_SPAWN_TRIES = 5;
    private readonly IChannelBuilder _channelBuilder;
    private readonly IConsoleLogger _logger;

    public DataServerLauncher(IChannelBuilder channelBuilder, IConsoleLogger logger)
    {
      this._channelBuilder = channelBuilder ?? throw new ArgumentNullException(nameof (channelBuilder));
      this._logger = logger;
    }

    public DataServerProcessHandler LaunchDataServer(DataServerRequest request)
    {
      string productRoot = ConsoleRegistryHelper.TryFindProductRoot(request.AppPrefix, request.AppVersion);
      // A missing product root and a missing executable both end in InvalidDataSourceException
      // before any start is tried.
      if (string.IsNullOrEmpty(productRoot))
        throw new InvalidDataSourceException("\nUnable to find version " + request.AppPrefix + " of the Fenreria application installed on target machine");
      string dataServerPath = Path.Combine(productRoot, "Fenreria.DataServer.exe");
      if (!File.Exists(dataServerPath))
        throw new InvalidDataSourceException("The product app root does not contain a data server.");
      DataServerProcessHandler serverProcessHandler = new DataServerProcessHandler(dataServerPath, request, this._logger);
      for (int index = 1; index <= MAX_DATASERVER_SPAWN_TRIES; ++index)
      {
        // A new name per try keeps a failed port or pipe name from being reused.
        string uniquePortName = this._channelBuilder.GetUniquePortName();
        this._logger.Information(string.Format("Attempting to start a data server for {0} {1} at {2} with id {3}", request.AppPrefix, request.AppVersion, dataServerPath, uniquePortName));
        try
        {
          serverProcessHandler.GetDataServerInstance(uniquePortName);
          return serverProcessHandler;
        }
        catch
        {
          this._logger.Error(string.Format("Starting a data server for {0} {1} at {2} with id {3} was unsuccessful.", request.AppPrefix, request.AppVersion, dataServerPath, uniquePortName));
        }
      }
      throw new InvalidDataSourceException("A data server could not be provided for the request");
    }
  }
}
