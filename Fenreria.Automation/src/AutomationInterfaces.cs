/*
 * Adds the string keys this automation layer uses to ask the trunk for interfaces, on top of keys
 * inherited from AutomationBaseInterfaces such as AUTOMATION_INSTANCE. Each value is spelled the
 * same as its name. Lookups compare keys by string equality, so two keys with the same text would
 * select the same object.
 */
namespace Fenreria.Automation
{
   public class AutomationInterfaces : AutomationBaseInterfaces
   {
      public const string AUTOMATION_FRAME_PRIORITY = "AUTOMATION_FRAME_PRIORITY";

      #region AutomationResults
      public const string AUTOMATION_RESULTS_POSITIONAL_STABILITY = "AUTOMATION_RESULTS_POSITIONAL_STABILITY";
      public const string AUTOMATION_RESULTS_DIVERGENCE = "AUTOMATION_RESULTS_DIVERGENCE";
      public const string AUTOMATION_RESULTS_TOPHAT = "AUTOMATION_RESULTS_TOPHAT";
      public const string AUTOMATION_RESULTS_1D_TOPHAT = "AUTOMATION_RESULTS_1D_TOPHAT";
      public const string AUTOMATION_RESULTS_GAUSSIAN = "AUTOMATION_RESULTS_GAUSSIAN";
      public const string AUTOMATION_RESULTS_1D_GAUSSIAN = "AUTOMATION_RESULTS_1D_GAUSSIAN";
      /// <summary>
      /// These two keys are served by the same AutomationResults type in AutomationBGCLT but are
      /// cached separately.
      /// </summary>
      public const string AUTOMATION_PARTITION_RESULTS = "AUTOMATION_PARTITION_RESULTS";
      public const string AUTOMATION_RESULTS_CUSTOM = "AUTOMATION_RESULTS_CUSTOM";
      #endregion
      public const string AUTOMATION_PARTITION = "AUTOMATION_PARTITION";
      /// <summary>
      /// This key is a static property over a private constant rather than a public const, so it
      /// cannot appear in switch case labels or attribute arguments, though equality comparisons
      /// work the same.
      /// </summary>
      private const string aUTOMATION_PROGRAMMABLE_SETTINGS = "AUTOMATION_PROGRAMMABLE_SETTINGS";
      public static string AUTOMATION_PROGRAMMABLE_SETTINGS {
         get {
            return aUTOMATION_PROGRAMMABLE_SETTINGS;
         }
      }
      public const string AUTOMATION_MULTITAP = "AUTOMATION_MULTITAP";
      public const string AUTOMATION_CROSSHAIR = "AUTOMATION_CROSSHAIR";
      public const string AUTOMATION_CURSOR = "AUTOMATION_CURSOR";
      public const string AUTOMATION_SMEAR_CORRECTION = "AUTOMATION_SMEAR_CORRECTION";
      public const string AUTOMATION_POWERMETER = "AUTOMATION_POWERMETER";
      public const string AUTOMATION_BEAMWIDTH_BASIS = "AUTOMATION_BEAMWIDTH_BASIS";
      public const string AUTOMATION_BEAM_MAKER = "AUTOMATION_BEAM_MAKER";
   }
}
