/*
 * Checks four contract rules directly, with no shared state between tests. Edition support is read
 * from a type's attribute. Enum types in three assemblies must not give two names one value.
 * PrivilegeHelper must treat null dictionaries and a non-bool setting as expected. Old
 * center-tracking values must map to crosshair tracking.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BG.Interfaces;
using EvsaLix.Application;
using EvsaLix.Results;
using Fenreria.Interfaces.Applications;
using Fenreria.Interfaces.BeamDisplay;
using Fenreria.Interfaces.DataSource;
using Fenreria.Interfaces.Privilege;
using Fenreria.Interfaces.ResultEngine;
using Fenreria.Privileges;
using Xunit;

namespace Fenreria.Tests.Contracts
{
    /// <summary>
    /// The rules that the contracts (053, BG.Interfaces, 030) hold as code, as their callers use them.
    /// </summary>
    public class ContractRuleTests
    {
        [AllowedApplications(ApplicationTypes.BG_PROFESSIONAL, ApplicationTypes.BG_ENTERPRISE)]
        private sealed class ProfessionalCalculation { }

        [DisallowedApplications(ApplicationTypes.BG_STANDARD)]
        private sealed class NotInStandardCalculation { }

        /// <summary>
        /// An empty edition list: the assertions below expect it to refuse even BG_PROFESSIONAL,
        /// not to mean no restriction.
        /// </summary>
        [AllowedApplications]
        private sealed class NoEditionCalculation { }

        /// <summary>
        /// Only the first ApplicationSupportAttribute on the type counts. A type with none is
        /// supported for every edition, which the assertion on ContractRuleTests itself relies on.
        /// </summary>
        private static bool Supports(Type calculation, ApplicationTypes edition)
        {
            // As the result factory (031) reads a result library's calculation: no attribute, every edition.
            var support = calculation.GetCustomAttributes().OfType<ApplicationSupportAttribute>().FirstOrDefault();
            return support == null || support.IsAllowed(edition);
        }

        [Fact]
        public void ApplicationSupport_AllowsTheListedEditionsOnly_OrAllButTheDisallowed()
        {
            Assert.True(Supports(typeof(ProfessionalCalculation), ApplicationTypes.BG_ENTERPRISE));
            Assert.False(Supports(typeof(ProfessionalCalculation), ApplicationTypes.BG_STANDARD));
            Assert.False(Supports(typeof(NotInStandardCalculation), ApplicationTypes.BG_STANDARD));
            // A disallowed list refuses only its members, so an edition it does not name passes.
            Assert.True(Supports(typeof(NotInStandardCalculation), ApplicationTypes.BEAM_MIC));
            Assert.False(Supports(typeof(NoEditionCalculation), ApplicationTypes.BG_PROFESSIONAL));
            Assert.True(Supports(typeof(ContractRuleTests), ApplicationTypes.BG_STANDARD));
        }

        /// <summary>
        /// An enum is reported when its name count exceeds its distinct value count. For example, A
        /// = 1 and B = 1 gives two names but one value. Distinct compares the boxed enums by value.
        /// </summary>
        [Fact]
        public void KeyEnums_GiveEachValueOneName()
        {
            // Trunk keys and state, setting and privilege names are the members' ToString, matched with
            // keys that other parts write. Where two names share a value, ToString gives either of them
            // and a lookup under the other misses (033's capture rate found no start/stop).
            var shared = new[] { typeof(DataSourceInterfaces), typeof(ResultType), typeof(BGProgrammableCalculationNames) }
                .SelectMany(t => LoadableTypes(t.Assembly))
                .Where(t => t.IsEnum && (Regex.IsMatch(t.Name, "(Interfaces|State|Names|Settings|Privileges)$") || t == typeof(MasterFrameName)))
                .Where(t => Enum.GetNames(t).Length != Enum.GetValues(t).Cast<object>().Distinct().Count())
                .Select(t => t.FullName);
            // The message lists the full names of every offending enum, so a failure names them
            // all at once.
            Assert.Empty(shared);
        }

        /// <summary>
        /// When some types fail to load, GetTypes throws, and its Types array holds nulls for the
        /// failed ones. Dropping the nulls lets the scan still cover the rest of the assembly.
        /// </summary>
        private static Type[] LoadableTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }

        [Fact]
        public void PrivilegeHelper_AuthorizesWhereNothingIsSet_AndRefusesASettingThatIsNotABool()
        {
            // Built as the sources build their panels' privileges (105 PGRRawDataSource).
            var panels = new PrivilegeDictionary
            {
                { "SET_ROI", new PrivilegeDictionary { { ApplicationTypes.BG_STANDARD.ToString(), "no" } } },
            };
            var helper = PrivilegeHelper.GetPrivilegeHelper();

            // A null dictionary on either side means nothing is set, so the call authorizes.
            Assert.True(helper.IsAuthorized(ApplicationTypes.BG_STANDARD, null, new PrivilegeDictionary()));
            Assert.True(helper.IsAuthorized(ApplicationTypes.BG_STANDARD, new PrivilegeDictionary(), null));
            // The setting "no" is not a bool. xUnit's Assert.Throws demands exactly Exception, so
            // a derived exception type would fail this test.
            Assert.Throws<Exception>(() => helper.IsAuthorized(ApplicationTypes.BG_STANDARD, panels["SET_ROI"] as IPrivilegeDictionary, new PrivilegeDictionary()));
        }

        [Fact]
        public void DeprecatedCenterTracking_OfAnOldSetupGivesTheCrosshairsTracking()
        {
            // As the crosshair (005) loads an old setup's TRACKING_MODE.
            Assert.Equal(CrosshairTracking.Disabled, BeamDisplayDeprecated.ECenterTrackingToCrosshairTracking(ECenterTracking.DISABLED));
            Assert.Equal(CrosshairTracking.Manual, BeamDisplayDeprecated.ECenterTrackingToCrosshairTracking(ECenterTracking.MANUAL));
            Assert.Equal(CrosshairTracking.Peak, BeamDisplayDeprecated.ECenterTrackingToCrosshairTracking(ECenterTracking.PEAK));
            Assert.Equal(CrosshairTracking.Centroid, BeamDisplayDeprecated.ECenterTrackingToCrosshairTracking(ECenterTracking.CENTROID));
            // A cast value with no case of its own is expected to fall back to Disabled.
            Assert.Equal(CrosshairTracking.Disabled, BeamDisplayDeprecated.ECenterTrackingToCrosshairTracking((ECenterTracking)9));
        }
    }
}
