/*
 * HDF5 serializer that binds types through a BGSerializationBinder.
 */
using EvsaLix.Configuration.HDF5;
using EvsaLix.Diagnostics;

namespace BG.Setup
{
	public class BGHDF5Serializer : HDF5Serializer
	{
		public BGHDF5Serializer(IAppLogger logger) : base(logger, new BGSerializationBinder())
		{
		}
	}
}
