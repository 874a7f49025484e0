/*
 * Describes a rectangular sub-area of the frame as fractions of the frame size and turns it into a
 * pixel-based LimitingFormat for the current frame dimensions. The master partition ignores every
 * setter and so keeps covering the whole frame. Any change to size, offset or frame dimensions
 * drops the cached format and notifies listeners; LimitingFormat rebuilds the format on its next
 * read. State is saved in pixels together with the frame size and converted back to fractions on
 * load.
 */
using System;
using EvsaLix.Configuration;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Shared;
using System.Windows;
using Fenreria.TreePattern.Interfaces;

namespace Fenreria.ResultEngine
{
	public class Partition : INamedPartition
	{
		public Partition(IPartitionManager manager, bool master = true)
		{
			_manager = manager;
			_iAmMasterPartition = master;
		}

		/// <summary>
		/// Ad-hoc frame area. As percentages, within bounds {0.0 - 1.0}
		/// Relative to the major and minor axis of the laser frame
		/// </summary>
		public double Width
		{
			get { return _w; }
			set {
				if (_iAmMasterPartition) return; //Can't set major/master partition
				value = Math.Min(1.0, value); //Limit the range 
				value = Math.Max(0.0, value);
				if (_w == value) return;
				_w = value;
				_format = null; //Rebuild LimitingFormat when asked next
				// Pulls the offset back so the area stays inside the frame; for example, width 0.6
				// with offset 0.7 moves the offset to 0.4.
				if (_w + _offsetX > 1.0)
					_offsetX = 1.0 - _w;
				_changeCallbacks.CallAll(cb => cb.FormatChanged(this));
			}
		}

		/// <summary>
		/// Ad-hoc frame area. As percentages, within bounds {0.0 - 1.0}
		/// Relative to the major and minor axis of the laser frame
		/// </summary>
		public double Height
		{
			get { return _h; }
			set
			{
				if (_iAmMasterPartition) return; //Master cannot be changed
				value = Math.Min(1.0, value); //In percentages
				value = Math.Max(0.0, value);
				if (_h == value) return;
				_h = value;
				_format = null;
				// The same containment rule, applied on the vertical axis.
				if (_h + _offsetY > 1.0)
					_offsetY = 1.0 - _h;
				_changeCallbacks.CallAll(cb => cb.FormatChanged(this));
			}
		}

		public double OffsetX
		{
			get { return _offsetX; }
			set
			{
				if (_iAmMasterPartition) return; //Can't change master
				value = Math.Min(1.0, value); //Limit the range 
				value = Math.Max(0.0, value);
				if (_offsetX == value) return;
				_offsetX = value;
				_format = null;
				_changeCallbacks.CallAll(cb => cb.FormatChanged(this));
			}
		}

		public double OffsetY
		{
			get { return _offsetY; }
			set
			{
				if (_iAmMasterPartition) return; //Can't change
				value = Math.Min(1.0, value); //Limit the range 
				value = Math.Max(0.0, value);
				if (_offsetY == value) return;
				_offsetY = value;
				_format = null;
				_changeCallbacks.CallAll(cb => cb.FormatChanged(this));
			}
		}

		public bool AddCallback(IServerChange callback)
		{
            return _changeCallbacks.AddCallback(callback as IPartitionChange);
		}

		public bool RemoveCallback(IServerChange callback)
		{
			return _changeCallbacks.RemoveCallback(callback as IPartitionChange);
		}

		public void EventRefresh(IServerChange callback)
		{
            var cb = callback as IPartitionChange;
            if (cb != null)
				cb.FormatChanged(this);
		}

		public ILimitingFormat LimitingFormat
		{
			get
			{
				if (_format == null)
				{
					// The format's point is the area's centre in pixels. For example, frame width
					// 200, offset 0.25 and width 0.5 give a centre x of 50 + 50 = 100 and a pixel
					// width of 100.
					var offsetPoint = new Point(_currMaxWidth * _offsetX + (_currMaxWidth * _w) / 2.0, _currMaxHeight * _offsetY + (_currMaxHeight * _h) / 2.0);
					_format = new LimitingFormat((int)Math.Round(_currMaxWidth * _w), (int)Math.Round(_currMaxHeight * _h), offsetPoint);
				}
					
				return _format;
			}
		}

		/// <summary>
		/// Keeps the same fractions and rebuilds the pixel format for the new size. Listeners are
		/// notified even when the size is unchanged.
		/// </summary>
		public void SetFrameFormat(Int32 width, Int32 height)
		{
			_currMaxWidth = width;
			_currMaxHeight = height;
			_format = null; 
			_changeCallbacks.CallAll(cb => cb.FormatChanged(this));
		}

		public void SetState(IPersistentStateDictionary nodes)
		{
			// When any entry is missing, the current settings are left as they are; an
			// unrecognised FORMAT node type throws.
			if (!nodes.ContainsKey("FORMAT")) return; //Complain and move on
			if (!nodes.ContainsKey("LAST_FRAME_WIDTH")) return;
			if (!nodes.ContainsKey("LAST_FRAME_HEIGHT")) return;
			var frameW = (int)nodes["LAST_FRAME_WIDTH"];
			var frameH = (int)nodes["LAST_FRAME_HEIGHT"];

			var formatNode = nodes["FORMAT"];
			ILimitingFormat aFormat;
			var iFormat = formatNode as ILimitingFormat;
			if (iFormat != null) aFormat = iFormat;
			else if (formatNode is PersistentStateDictionary) aFormat = new LimitingFormat(formatNode as PersistentStateDictionary);
			else throw new InvalidOperationException("The limiting format state was not in a recognized format.");

			// The fractions are applied before the frame size, and SetFrameFormat then rebuilds
			// the cached format and notifies once more. On the master partition these setters do
			// nothing.
			Width = aFormat.Major / frameW;
			Height = aFormat.Minor / frameH;
			OffsetX = (double)aFormat.OffsetX / frameW;
			OffsetY = (double)aFormat.OffsetY / frameH;
			SetFrameFormat(frameW, frameH);
		}

		public IPersistentStateDictionary GetState()
		{
			var nodes = new PersistentStateDictionary();
			nodes["LAST_FRAME_WIDTH"] = _currMaxWidth;
			nodes["LAST_FRAME_HEIGHT"] = _currMaxHeight;
			// Reading LimitingFormat builds the cached format if needed, so the saved pixel values
			// match the saved frame size.
			nodes["FORMAT"] = LimitingFormat.GetState();
			return nodes;
		}

		public Int32 MaxWidth
		{
			get { return _currMaxWidth; }
		}

		public Int32 MaxHeight
		{
			get { return _currMaxHeight; }
		}

		/// <summary>
		/// Name and Id are resolved through the manager on every read; nothing is cached here.
		/// </summary>
		public string Name
		{
			get
			{
				return _manager.NameOf(this);
			}
		}

		public string Id
		{
			get
			{
				return _manager.IDOf(this);
			}
		}

		double _offsetX;
		double _offsetY;
		double _w = 1.0;
		double _h = 1.0;
		/// <summary>
		/// The initializer value is replaced by the constructor argument.
		/// </summary>
		private readonly bool _iAmMasterPartition = true;
		Int32 _currMaxWidth;
		Int32 _currMaxHeight;
		ILimitingFormat _format;
		ServerChangeCollection<IPartitionChange> _changeCallbacks = new ServerChangeCollection<IPartitionChange>();
		private readonly IPartitionManager _manager;
	}
}
