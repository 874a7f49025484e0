/*
 * Software bad pixel correction: an on switch, a mode, and an editable pixel list that can be
 * cleared, persisted, and read from or written to files.
 */
using EvsaLix.Configuration;
using System.Collections.Generic;

namespace Fenreria.Interfaces.DataSource
{
	/// <summary>
	/// Aliases share values, so PixelMode equals SINGLE and naming both in one switch fails to
	/// compile as duplicate cases.
	/// </summary>
	public enum SWBadPixelCorrectionMode { SINGLE, ROW, COLUMN,
		// The names that 033's software bad pixel correction uses.
		PixelMode = SINGLE, RowMode = ROW, ColumnMode = COLUMN }
	
	public interface ISWBadPixelCorrection
	{
		bool SWBadPixCorrect { get; set; }

	    void Add(IPixel p);
		void Remove(IPixel p);

		IList<IPixel> PixelList { get; }
		void PersistPixelList();
		bool IsCurrent { get; set; }
		void ClearList();
		void Read(string fileName);
		void Write(string fileName);
		bool Editing { get; set; }
		SWBadPixelCorrectionMode BadPixelCorrectionMode { get; set; }
	}
}
