/*
 * Gives automation clients control of the data source's frame buffer: choosing which buffered
 * frame to compute, write-locking frames, commenting frames and setting capacity. The data-source
 * trunk is resolved in the constructor. The buffer and the frame-computer manager are resolved
 * lazily and cached on first use, and either lookup throws if the trunk does not provide it.
 */
using Fenreria.Interfaces.DataSource;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.Automation
{

	public class AutomationFrameBuffer : SingletonRefObject, IAFrameBuffer, IACommenting
	{
		private ICoreLogicTrunk _dsTrunk;
		private IManageFrameComputers _mfc;
		private IFrameBuffer _frameBuffer;

		public AutomationFrameBuffer(ICoreLogicTrunk Trunk)
		{
			_dsTrunk = Trunk.GetInterfaceX(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK)) as ICoreLogicTrunk;
			if (_dsTrunk == null)
			{
				throw new AutomationCoreCorruptionException(nameof(DataSourceInterfaces.DATA_SOURCE_TRUNK));
			}
		}

		#region IAFrameBuffer implementation

		public uint BufferSlot
		{
			set
			{
				// Slots wrap modulo capacity and are 1-based, so with 10 frames, 13 selects frame
				// 3 and 10 wraps to 0, which selects frame 10. A capacity of 0 makes the modulo
				// throw DivideByZeroException.
				value = value % (uint)Buffer.NumFrames;
				MFC.ComputeFrame(value == 0 ? Buffer.GetFrame(Buffer.NumFrames) : Buffer.GetFrame((int)value));
			}
		}

		public uint Current
		{
			get
			{
				int current = Buffer.CurrentFrameNum;
				// A buffer reporting zero or a negative current frame is presented as frame 1.
				return current <= 0 ? 1 : (uint)current;
			}
		}

		public bool LockCurrentFrame
		{
			get => Buffer.WriteProtectOn;
			set => Buffer.WriteProtectOn = value;
		}

		public bool AllFramesLocked
		{
			get => Buffer.WriteProtectAllOn;
			set => Buffer.WriteProtectAllOn = value;
		}

		public string CurrentFrameComment
		{
			get => Buffer.Comment;
			set => Buffer.CommentFrame(value);
		}

		public string CommentAllBufferedFrames
		{ set { CurrentFrameComment = value; Buffer.CommentAll(); } }

		public bool CommentNewFrames
		{
			get => Buffer.CommentOn;
			set => Buffer.CommentOn = value;
		}

		public uint Capacity
		{
			get => (uint)Buffer.NumFrames;
			set => Buffer.NumFrames = (int)value;
		}
		#endregion

		#region private members

		/// <summary>
		/// Looked up on first access and cached; a lookup that returns null throws instead.
		/// </summary>
		private IFrameBuffer Buffer
		{
			get
			{
				if (_frameBuffer == null)
				{
					_frameBuffer = (IFrameBuffer)_dsTrunk.GetInterfaceX(nameof(DataSourceInterfaces.FRAMEBUFFER));
					if (_frameBuffer == null)
					{
						throw new AutomationCoreCorruptionException(nameof(DataSourceInterfaces.FRAMEBUFFER));
					}
				}

				return _frameBuffer;
			}
		}

		/// <summary>
		/// Resolved through the data-source trunk by the enum's name, the same key that
		/// AutomationFrame uses to register itself.
		/// </summary>
		private IManageFrameComputers MFC
		{
			get
			{
				if (_mfc == null)
				{
					_mfc = (IManageFrameComputers)_dsTrunk.GetInterfaceX(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString());
					if (_mfc == null)
					{
						throw new AutomationCoreCorruptionException(DataSourceInterfaces.FRAME_COMPUTER_MANAGER.ToString());
					}
				}
				return _mfc;
			}
		}
		#endregion

	}
}
