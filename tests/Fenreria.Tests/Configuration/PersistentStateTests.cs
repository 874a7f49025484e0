using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using EvsaLix.Configuration;
using EvsaLix.Results.Translation;
using Xunit;

namespace Fenreria.Tests.Configuration
{
    /// <summary>
    /// The state dictionary as the parts' GetState and SetState use it: through 028's
    /// TranslationProvider, and through Trunk below, written the way the parts' trunks hand each
    /// child its own node.
    /// </summary>
    public class PersistentStateTests
    {
        private enum Direction { None, Horizontal, Vertical }

        private sealed class Leaf : IPersistent
        {
            public double Gain = 1;
            public Direction Direction = Direction.Horizontal;
            public int[] Table = { 1, 2 };

            public IPersistentStateDictionary GetState() => new PersistentStateDictionary
            {
                { "GAIN", Gain }, { "DIRECTION", Direction }, { "TABLE", Table },
            };

            public void SetState(IPersistentStateDictionary nodes)
            {
                // A factory default: a missing GAIN sets 0.5.
                nodes.TryApplyValue<double>("GAIN", v => Gain = v, () => 0.5);
                // A value default: a missing DIRECTION sets None.
                nodes.TryApplyValue("DIRECTION", v => Direction = v, Direction.None);
                // No default: a missing TABLE leaves the array as it was.
                nodes.TryApplyValue<int[]>("TABLE", v => Table = v);
            }
        }

        private sealed class Trunk : IPersistent
        {
            public readonly Leaf Egb = new Leaf();
            public readonly Leaf Trigger = new Leaf();
            public string Name = "trunk";

            public IPersistentStateDictionary GetState() => new PersistentStateDictionary
            {
                ["NAME"] = Name, ["EGB"] = Egb.GetState(), ["TRIGGER"] = Trigger.GetState(),
            };

            public void SetState(IPersistentStateDictionary nodes)
            {
                nodes.TryApplyValue("NAME", (string v) => Name = v);
                // A missing EGB node skips Egb.SetState, so the Egb leaf keeps all its values.
                nodes.TryApplyValue("EGB", s => Egb.SetState(s));
                // TRIGGER always gets SetState, with an empty node when missing, so its defaults
                // still apply.
                Trigger.SetState(nodes.GetStateAtPathOrEmpty(SettingPath.Create("TRIGGER")));
            }
        }

        [Fact]
        public void AStateWithChildren_RestoresAnEqualObjectThroughItsOwnSetState()
        {
            // 028's TranslationProvider keeps its unit settings in a child state of several enum types.
            var saved = new TranslationProvider();
            saved.Settings.PowerEnergyQuantifier = EnergyUnitQuantifier.Micro;
            saved.Settings.PowerEnergyBase = EnergyUnitBase.Energy;
            saved.Settings.BeamWidthUnits = LengthUnits.Microns;
            saved.Settings.DistanceUnits = LengthUnits.Meters;
            saved.Settings.DivergenceAngleUnits = AngleUnits.Degrees;

            var restored = new TranslationProvider();
            restored.SetState(saved.GetState());

            Assert.Equal(EnergyUnitQuantifier.Micro, restored.Settings.PowerEnergyQuantifier);
            Assert.Equal(EnergyUnitBase.Energy, restored.Settings.PowerEnergyBase);
            Assert.Equal(LengthUnits.Microns, restored.Settings.BeamWidthUnits);
            Assert.Equal(LengthUnits.Meters, restored.Settings.DistanceUnits);
            Assert.Equal(AngleUnits.Degrees, restored.Settings.DivergenceAngleUnits);
            Assert.True(new PersistentStateDictionaryComparer().Compare(saved.GetState(), restored.GetState()).AreEqual);
        }

        [Fact]
        public void AMissingKey_GivesTheCallersDefault_AndAMissingChildKeepsItsValues()
        {
            var trunk = new Trunk();
            trunk.Egb.Gain = 9;
            trunk.Trigger.Gain = 9;
            trunk.Trigger.Table = new[] { 5 };

            // Only an empty TRIGGER is given: NAME and EGB keep their values, and the Trigger leaf
            // takes its defaults except for TABLE.
            trunk.SetState(new PersistentStateDictionary { ["TRIGGER"] = new PersistentStateDictionary() });

            Assert.Equal("trunk", trunk.Name);
            Assert.Equal(9, trunk.Egb.Gain);
            Assert.Equal(0.5, trunk.Trigger.Gain);
            Assert.Equal(Direction.None, trunk.Trigger.Direction);
            Assert.Equal(new[] { 5 }, trunk.Trigger.Table);

            var state = new PersistentStateDictionary();
            Assert.Equal(4d, state.GetValue("Z", 4d));
            // A missing key returns false without calling the action, so the throwing lambda never
            // runs.
            Assert.False(state.TryApplyValue("ON", (bool on) => throw new InvalidOperationException()));
            // The indexer gives null for a missing key rather than throwing.
            Assert.Null(((IPersistentStateDictionary)state)["ON"]);
        }

        [Fact]
        public void AValueOfAnotherType_IsNotReadable_ButAStoredNullIsForNullableTypes()
        {
            IPersistentStateDictionary state = new PersistentStateDictionary { { "StateVersion", "2.1" }, { "MIN", null } };

            // The string "2.1" is not converted to a Version.
            Assert.False(state.TryGetValue("StateVersion", out Version _));
            Assert.True(state.TryGetValue("StateVersion", out string text));
            Assert.Equal("2.1", text);
            // A value of another type makes TryApplyValue apply the fallback.
            Assert.Equal(Direction.Vertical, GetDirection(state, Direction.Vertical));
            // GetValue throws on a type mismatch, where TryGetValue returns false.
            Assert.Throws<InvalidCastException>(() => state.GetValue("StateVersion", 0));

            double? min = 1;
            // A stored null is applied to a nullable type, overwriting 1.
            Assert.True(state.TryApplyValue<double?>("MIN", v => min = v));
            Assert.Null(min);
            // The same null is not readable as a non-nullable int.
            Assert.False(state.TryGetValue("MIN", out int _));
        }

        private static Direction GetDirection(IPersistentStateDictionary state, Direction fallback)
        {
            var direction = Direction.None;
            state.TryApplyValue("StateVersion", v => direction = v, fallback);
            return direction;
        }

        [Fact]
        public void AKeySetAtAPath_IsFoundAtThatPath_AndAValueOnThePathBlocksIt()
        {
            IPersistentStateDictionary state = new PersistentStateDictionary { { "VALUE", 1 } };
            var dsState = new PersistentStateDictionary { { "GAIN", 2.0 } };

            // The "DataSource" node is created to hold the new key.
            state.SetKeyAtPath(SettingPath.Create("DataSource"), "SP920", dsState);

            Assert.Same(dsState, state.GetStateAtPath(SettingPath.Create("DataSource"))["SP920"]);
            Assert.Same(state, state.GetStateAtPath(SettingPath.Root));
            // A path through a missing node gives null.
            Assert.Null(state.GetStateAtPath(SettingPath.Create("Other", "SP920")));
            // VALUE holds a value, not a node: the lookup gives null, the OrEmpty form gives an
            // empty node, and setting a key under it throws.
            Assert.Null(state.GetStateAtPath(SettingPath.Create("VALUE")));
            Assert.Empty(state.GetStateAtPathOrEmpty(SettingPath.Create("VALUE")).Keys);
            Assert.Throws<InvalidOperationException>(() => state.SetKeyAtPath(SettingPath.Create("VALUE"), "x", 1));
        }

        [Fact]
        public void TheComparer_FindsTheFirstDifferenceBelowTheRoot_AndTakesNullForMissing()
        {
            var comparer = new PersistentStateDictionaryComparer();
            var disk = new Trunk().GetState();
            var running = new Trunk();
            var withNull = running.GetState();
            withNull["LAYOUT"] = null;

            // A null on one side and a missing key on the other compare equal, and equality gives
            // an empty message.
            Assert.Equal((true, ""), comparer.Compare(disk, withNull));

            running.Trigger.Table = new[] { 1, 3 };
            // A difference is reported at its absolute path below the root.
            Assert.Equal((false, "/TRIGGER/TABLE: the arrays differ"), comparer.Compare(disk, running.GetState()));

            // TABLE is put back so that GAIN is the only difference.
            running.Trigger.Table = new[] { 1, 2 };
            running.Egb.Gain = 2;
            Assert.Equal((false, "/EGB/GAIN: 1 differs from 2"), comparer.Compare(disk, running.GetState()));
        }

        [Fact]
        public void Prune_RemovesNullValuesInEveryNode()
        {
            IPersistentStateDictionary state = new PersistentStateDictionary
            {
                { "LAYOUT", null },
                { "CHILD", new PersistentStateDictionary { { "A", null }, { "B", 2 } } },
            };

            state.Prune();

            // CHILD stays while its null entry A is removed.
            Assert.Equal(new[] { "CHILD" }, state.Keys);
            Assert.Equal(new[] { "B" }, ((IPersistentStateDictionary)state["CHILD"]).Keys);
        }

        [Fact]
        public void AState_CrossesAProcessBoundaryByValue()
        {
            var state = new Trunk().GetState();
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, state);
                stream.Position = 0;
                // The deserialized copy is a separate object, so the comparison is by value.
                var copy = (IPersistentStateDictionary)formatter.Deserialize(stream);

                Assert.True(new PersistentStateDictionaryComparer().Compare(state, copy).AreEqual);
            }
        }

        [Fact]
        public void SettingNodes_AreCreatedAlongAPath_AndAValueOnThePathGivesNull()
        {
            var container = new Dictionary<string, object> { { "settings", 1 } };
            var path = SettingPath.Create("frameData", "export");

            // The lookup creates no nodes along the path.
            Assert.Empty(container.GetNodeOrEmpty(path));
            Assert.False(container.ContainsKey("frameData"));

            container.GetOrCreateNode(path).SetOrAdd("SaveFormat", "Tiff");
            Assert.Equal("Tiff", container.GetNodeOrEmpty(SettingPath.Root.Combine("frameData").Combine("export"))["SaveFormat"]);

            // "settings" holds a value, so a path to it or through it gives null.
            Assert.Null(container.GetNodeOrEmpty(SettingPath.Create("settings", "x")));
            // An existing value is not replaced by a node; the call gives null.
            Assert.Null(container.GetOrCreateNode(SettingPath.Create("settings")));
            Assert.Equal("/frameData/export", path.AbsolutePath);
            // Equality goes by path and key, however the path was built.
            Assert.Equal(new SettingChange(path, "SaveFormat"), new SettingChange(SettingPath.Create("frameData", "export"), "SaveFormat"));
            Assert.NotEqual(new SettingChange(path, "SaveFormat"), new SettingChange(SettingPath.Root, "SaveFormat"));
        }
    }
}
