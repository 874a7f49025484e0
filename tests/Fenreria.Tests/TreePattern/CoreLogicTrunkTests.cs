using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Fenreria.Shared;
using Fenreria.TreePattern;
using Fenreria.TreePattern.Interfaces;
using Xunit;

namespace Fenreria.Tests.TreePattern
{
    /// <summary>
    /// A service joined to a CoreLogicTrunk as the parts join theirs: it is stored under a name,
    /// keeps the listeners of its change interface in a ServerChangeCollection and tells them
    /// through CallAll.
    /// </summary>
    public class CoreLogicTrunkTests
    {
        public interface IShutterChange : IServerChange
        {
            void ShutterChanged(object sender);
        }

        public interface IShutterFaultChange : IShutterChange
        {
            void ShutterFaulted(object sender);
        }

        private class Shutter : SingletonRefObject, ISupportServerChange
        {
            public readonly ServerChangeCollection<IShutterChange> Callbacks = new ServerChangeCollection<IShutterChange>("Shutter.cs");
            public bool Listened;

            public Shutter()
            {
                Callbacks.NotEmpty += (sender, e) => Listened = true;
                Callbacks.Empty += (sender, e) => Listened = false;
            }

            public void Open() => Callbacks.CallAll(cb => cb.ShutterChanged(this));
            public void Fault() => Callbacks.CallAll<IShutterFaultChange>(cb => cb.ShutterFaulted(this));

            public bool AddCallback(IServerChange callback) => Callbacks.AddCallback(callback as IShutterChange);
            public bool RemoveCallback(IServerChange callback) => Callbacks.RemoveCallback(callback as IShutterChange);
            public void EventRefresh(IServerChange callback) => (callback as IShutterChange)?.ShutterChanged(this);
        }

        private class Listener : IShutterFaultChange
        {
            public readonly List<string> Heard = new List<string>();
            public Action OnChange = () => { };
            public void ShutterChanged(object sender) { Heard.Add("changed"); OnChange(); }
            public void ShutterFaulted(object sender) => Heard.Add("faulted");
        }

        private class PlainListener : IShutterChange
        {
            public int Heard;
            public void ShutterChanged(object sender) => Heard++;
        }

        /// <summary>A listener in another process whose channel has closed.</summary>
        private class GoneListener : RealProxy
        {
            public GoneListener() : base(typeof(IShutterChange)) { }
            public override IMessage Invoke(IMessage msg) =>
                new ReturnMessage(new RemotingException("the listener's process has gone away"), (IMethodCallMessage)msg);
        }

        private static (CoreLogicTrunk Trunk, Shutter Shutter) NewTrunk()
        {
            var trunk = new CoreLogicTrunk();
            var shutter = new Shutter();
            trunk.AddInterfaceX("SHUTTER", shutter);
            return (trunk, shutter);
        }

        [Fact]
        public void ACallbackAddedThroughTheTrunk_HearsTheServicesChanges_UntilRemoved()
        {
            var (trunk, shutter) = NewTrunk();
            var listener = new Listener();

            Assert.True(trunk.AddCallback(listener));
            shutter.Open();
            Assert.True(trunk.RemoveCallback(listener));
            shutter.Open();

            Assert.Equal(new[] { "changed" }, listener.Heard);
            Assert.False(trunk.AddCallback(new UnrelatedChange()));
        }

        private class UnrelatedChange : IServerChange { }

        [Fact]
        public void GetInterfaceX_ReturnsWhatAddInterfaceXStored_AndNullForAnUnknownName()
        {
            var (trunk, shutter) = NewTrunk();

            Assert.Same(shutter, trunk.GetInterfaceX("SHUTTER"));
            Assert.Null(trunk.GetInterfaceX("NO_SUCH_SERVICE"));
        }

        [Fact]
        public void TheServiceHearsWhenItsFirstListenerComesAndItsLastGoes()
        {
            var (trunk, shutter) = NewTrunk();
            var first = new Listener();
            var second = new PlainListener();

            trunk.AddCallback(first);
            trunk.AddCallback(second);
            trunk.RemoveCallback(first);
            Assert.True(shutter.Listened);
            trunk.RemoveCallback(second);
            Assert.False(shutter.Listened);
        }

        [Fact]
        public void CallAll_WhenACallbackThrows_TheCallerGetsTheException_AndTheCallbackStays()
        {
            // As 033's Consumer.SetCallbacks relies on: it tries CallAll again when it throws, here
            // when the data server that a local callback is handed to has gone away.
            var (trunk, shutter) = NewTrunk();
            var failing = new Listener { OnChange = () => throw new RemotingException("data server gone") };
            trunk.AddCallback(failing);

            Assert.Throws<RemotingException>(() => shutter.Open());
            failing.OnChange = () => { };
            shutter.Open();

            Assert.Equal(new[] { "changed", "changed" }, failing.Heard);
        }

        [Fact]
        public void CallAll_DropsARemoteListenerThatHasGoneAway_AndStillTellsTheOthers()
        {
            var (trunk, shutter) = NewTrunk();
            var gone = (IShutterChange)new GoneListener().GetTransparentProxy();
            var listener = new PlainListener();
            trunk.AddCallback(gone);
            trunk.AddCallback(listener);

            shutter.Open();

            Assert.Equal(1, listener.Heard);
            Assert.Equal(new[] { listener }, shutter.Callbacks.GetCallbacks());
        }

        [Fact]
        public void ACallbackRemovedByAnEarlierOneInTheSamePass_IsNotCalled()
        {
            var (trunk, shutter) = NewTrunk();
            var first = new Listener();
            var second = new PlainListener();
            first.OnChange = () => trunk.RemoveCallback(second);
            trunk.AddCallback(first);
            trunk.AddCallback(second);

            shutter.Open();

            Assert.Equal(0, second.Heard);
        }

        [Fact]
        public void CallAllOfASubInterface_TellsOnlyTheListenersThatImplementIt()
        {
            var (trunk, shutter) = NewTrunk();
            var faultListener = new Listener();
            var plain = new PlainListener();
            trunk.AddCallback(plain);
            trunk.AddCallback(faultListener);

            shutter.Fault();

            Assert.Equal(new[] { "faulted" }, faultListener.Heard);
            Assert.Equal(0, plain.Heard);
        }

        [Fact]
        public void AfterSynchronizeWith_CallAllTellsTheListenersInsideTheSynchronizer()
        {
            var (trunk, shutter) = NewTrunk();
            var inside = false;
            var heardInside = new List<bool>();
            shutter.Callbacks.SynchronizeWith(action => { inside = true; action(); inside = false; });
            trunk.AddCallback(new Listener { OnChange = () => heardInside.Add(inside) });

            shutter.Open();

            Assert.Equal(new[] { true }, heardInside);
        }

        [Fact]
        public void CallAllOnUI_WithoutAWpfApplication_TellsTheListenersHere()
        {
            var (trunk, shutter) = NewTrunk();
            var listener = new PlainListener();
            trunk.AddCallback(listener);

            shutter.Callbacks.CallAllOnUI(cb => cb.ShutterChanged(shutter));

            Assert.Equal(1, listener.Heard);
        }
    }
}
