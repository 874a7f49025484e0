/*
 * Lets automation callers create, delete and rename result-engine partitions. The constructor
 * resolves the result engine and its partition manager once, and throws if either is not found.
 * Both Create overloads turn a region into a frame size plus a fractional width, height and
 * top-left offset before passing it to GetOrCreatePartition. Delete and Rename fall back to the
 * active partition when no name is given.
 */
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Fenreria.Interfaces.ResultEngine;

namespace Fenreria.Automation
{
    public class AutomationPartition: SingletonRefObject, IAPartition
    {
        private readonly ISupportGetInterfaceX _resultEngine;
        private readonly IPartitionManager _partitionManager;

        public AutomationPartition(ISupportGetInterfaceX trunk)
        {
            _resultEngine = trunk.GetInterfaceX(nameof(ResultEngineInterfaces.RESULT_ENGINE)) as ISupportGetInterfaceX;
            if (_resultEngine == null)
                throw new AutomationCoreCorruptionException(nameof(ResultEngineInterfaces.RESULT_ENGINE));

            _partitionManager = _resultEngine.GetInterfaceX(ResultEngineInterfaces.PARTITION_MANAGER.ToString()) as IPartitionManager;
            if (_partitionManager == null)
                throw new AutomationCoreCorruptionException(ResultEngineInterfaces.PARTITION_MANAGER.ToString());

        }
        public void Create(string name = null)
        {
            var manualApertureComponent = (_resultEngine.GetInterfaceX(ResultEngineInterfaces.MANUAL_APERTURE.ToString())) as IManualAperture;
            // Without an enabled manual aperture, nothing is created and no error is raised.
            if ((manualApertureComponent == null) || (manualApertureComponent.IsEnabled == false))
                return;

            // Frame size is recovered by dividing the aperture size by its fraction of the frame,
            // and the top-left offset by subtracting half that fraction from the center. For
            // example, Width 200 with WidthPercent 0.25 gives a frame width of 800, and
            // CenterXPercent 0.5 gives a left edge of 0.5 - 0.125 = 0.375.
            var partition = _partitionManager.GetOrCreatePartition(name, 
                (int)(manualApertureComponent.Width / manualApertureComponent.WidthPercent),
                (int)(manualApertureComponent.Height / manualApertureComponent.HeightPercent),
                manualApertureComponent.WidthPercent,
                manualApertureComponent.HeightPercent,
                (manualApertureComponent.CenterXPercent - manualApertureComponent.WidthPercent / 2.0),
                (manualApertureComponent.CenterYPercent - manualApertureComponent.HeightPercent / 2.0));
    
        }

        public void Create(int centerX, int centerY, int width, int height, string name = null)
        {
            IResult w, h;

            // Frame size comes from the frame-info results. If either result or its value is
            // absent, the call returns without creating anything.
            w = _resultEngine.GetInterfaceX(ResultEngineInterfaces.RESULT.ToString() + ".frameInfoWidth") as IResult;
            if (w == null)
                return;
            var frameWidth = w.Value;
            if (frameWidth.HasValue == false)
                return;

            h = _resultEngine.GetInterfaceX(ResultEngineInterfaces.RESULT.ToString() + ".frameInfoHeight") as IResult;
            if (h == null)
                return;
            var frameHeight = h.Value;
            if (frameHeight.HasValue == false)
                return;

            var fWidth = frameWidth.Value;
            var fHeight = frameHeight.Value;

            // Pixel inputs become fractions of the frame: centerX 400 and width 200 on an 800-wide
            // frame give a left edge of (400 - 100) / 800 = 0.375.
            var partition = _partitionManager.GetOrCreatePartition(name, (int)fWidth, (int)fHeight, width / fWidth, height / fHeight, (centerX - width / 2.0) / fWidth, (centerY - height / 2.0) / fHeight);

        }

        public void Delete(string name = null)
        {
            if (name == null)
                name = _partitionManager.ActivePartition;
            _partitionManager.RemovePartition(name);
        }
        public void Rename(string name, string oldName = null)
        {
            if (oldName == null)
                oldName = _partitionManager.ActivePartition;
            // The manager takes the old name first, the reverse of this method's parameter order.
            _partitionManager.RenamePartition(oldName, name);
        }
    }
}
