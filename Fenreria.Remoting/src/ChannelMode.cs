/*
 * Names the two transports a remoting channel can use: TCP or IPC.
 */
namespace Fenreria.Remoting
{
	public enum ChannelMode
	{
		Tcp,
		Ipc
	}
}
