using Infragistics.DragDrop;

namespace Fenreria.Result.UI
{
    public partial class ResultsWindow
    {
        /// <summary>
        /// A result row was dropped on a window that took it (a floating result container, which
        /// shows it on its canvas): the row stays the grid's active one.
        /// </summary>
        private void DragSource_Drop(object sender, DragDropEventArgs e)
        {
            if (e.Data is ResultUI result)
            {
                this._currentResult = result;
            }
        }

        /// <summary>
        /// The drag is over, whether a window took the row or not: no record stays active.
        /// </summary>
        private void DragSource_DragEnd(object sender, DragDropEventArgs e)
        {
            this.xamDataGrid.ActiveRecord = null;
        }
    }
}
