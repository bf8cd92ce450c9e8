/*
 * Checks that the protocol's serialized objects survive a round trip through bytes, and that a
 * payload of another type is refused with SerializationException. It also checks, over a loopback
 * socket, that the proxy client and the command client each drop a peer sending such a payload.
 * The socket test uses one listener for both clients. Each Answer call accepts one peer, and
 * finally closes every accepted peer and the listener whatever the asserts do.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using BridaLor;
using PelteMex.Classes;
using Xunit;

namespace PelteMex.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void ActionsParentRoundTripKeepsValues()
        {
            // DictationAudioPosition is above Int32.MaxValue (5000000000 > 2147483647), so the
            // round trip shows all 64 bits are kept.
            var action = new PelteMexActionsObj
            {
                CurrentVocalDirectState = PelteMexActionsObj.VocalDirectStates.Recording,
                Record = PelteMexActionsObj.VocalDirectButtonStates.Down,
                DictationAudioPosition = 5000000000L,
                User = "bob",
                SessionName = "PC-1",
                IsInDictation = true
            };

            // The action is wrapped in its parent, turned into bytes, loaded back, and read
            // through ChildAction, so one pass covers both the parent's and the child's
            // serialization.
            var back = PelteMexActionsObjParent.LoadSerializedBytes(PelteMexActionsObjParent.SerializeToBytes(new PelteMexActionsObjParent(action))).ChildAction;

            Assert.Equal(PelteMexActionsObj.VocalDirectStates.Recording, back.CurrentVocalDirectState);
            Assert.Equal(PelteMexActionsObj.VocalDirectButtonStates.Down, back.Record);
            // PlayPause is never set, so this checks that an unset button comes back as None.
            Assert.Equal(PelteMexActionsObj.VocalDirectButtonStates.None, back.PlayPause);
            Assert.Equal(5000000000L, back.DictationAudioPosition);
            Assert.Equal("bob", back.User);
            Assert.Equal("PC-1", back.SessionName);
            Assert.True(back.IsInDictation);
        }

        [Fact]
        public void PcListRoundTripKeepsValues()
        {
            // ProxyServerCPUId is set after the constructor's three values, so the round trip also
            // covers a property outside the constructor.
            var pc = new VocalDirectPcInitObj("PC-1", "127.0.0.2", "bob") { ProxyServerCPUId = "CPU42" };
            var list = new VocalDirectPcInitObjList();
            list.Add(pc);

            var back = VocalDirectPcInitObjList.LoadSerializedBytes(VocalDirectPcInitObjList.SerializeToBytes(list));

            var item = Assert.Single(back.PCList);
            // Equals is asserted beside the explicit field tuple below, so a pass does not rest on
            // Equals alone.
            Assert.True(item.Equals(pc));
            Assert.Equal(("PC-1", "127.0.0.2", "bob", "CPU42"), (item.VocalDirectPcName, item.VocalDirectPcIP, item.AuthorLogon, item.ProxyServerCPUId));
        }

        [Fact]
        public void ForeignTypeIsRefused()
        {
            byte[] payload;
            using (var ms = new MemoryStream())
            {
                // The payload is written with the same formatter, so the only difference from a
                // valid list is the type.
                new BinaryFormatter().Serialize(ms, new List<string> { "PC-1" });
                payload = ms.ToArray();
            }

            Assert.Throws<SerializationException>(() => VocalDirectPcInitObjList.LoadSerializedBytes(payload));
        }

        // A peer that answers the app's proxy and command clients with another type than the protocol's,
        // and keeps the link open: each client refuses it and drops the link at once.
        [Fact]
        public void ForeignTypeFromThePeer_DropsTheProxyAndCommandLinks()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var peers = new List<TcpClient>();
            // Each Answer accepts one client, keeps it in peers so the link stays open, and sends
            // the foreign list; each client start therefore needs its own Answer before it.
            void Answer() => new Thread(() =>
            {
                var peer = listener.AcceptTcpClient();
                peers.Add(peer);
                new BinaryFormatter().Serialize(peer.GetStream(), new List<string> { "PC-1" });
            }).Start();
            try
            {
                Answer();
                var lost = new ManualResetEventSlim();
                var proxy = new VSDatingClient("127.0.0.1", port, false, null);
                proxy.ConnectionLost += lost.Set;
                proxy.Start(new PelteMexInitObj(string.Empty, string.Empty, "bob"));
                // The proxy's ConnectionLost must fire within 5 s, or the test fails with the
                // given message.
                Assert.True(lost.Wait(TimeSpan.FromSeconds(5)), "proxy link dropped");

                Answer();
                string reason = null;
                var command = new VSAudioCommand("127.0.0.1", port, false);
                command.ConnectionLost += why => reason = why;
                command.Start();
                // Not the 3 s silence of a peer that sends nothing.
                Assert.True(SpinWait.SpinUntil(() => reason != null, TimeSpan.FromSeconds(5)), "command link dropped");
                // The command client reports the loss with an empty reason.
                Assert.Equal("", reason);
                // The link is reported lost just before the client stops.
                Assert.True(SpinWait.SpinUntil(() => !command.IsRunning, TimeSpan.FromSeconds(1)), "command client stopped");
            }
            finally
            {
                // Stopping the listener and closing the kept peers runs even when an assert fails,
                // so no socket outlives the test.
                listener.Stop();
                peers.ForEach(peer => peer.Close());
            }
        }
    }
}
