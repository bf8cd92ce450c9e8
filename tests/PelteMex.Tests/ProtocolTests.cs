using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using BridaLor;
using Xunit;

namespace PelteMex.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void ActionsParentRoundTripKeepsValues()
        {
            var action = new PelteMexActionsObj
            {
                CurrentVocalDirectState = PelteMexActionsObj.VocalDirectStates.Recording,
                Record = PelteMexActionsObj.VocalDirectButtonStates.Down,
                DictationAudioPosition = 5000000000L,
                User = "bob",
                SessionName = "PC-1",
                IsInDictation = true
            };

            var back = PelteMexActionsObjParent.LoadSerializedBytes(PelteMexActionsObjParent.SerializeToBytes(new PelteMexActionsObjParent(action))).ChildAction;

            Assert.Equal(PelteMexActionsObj.VocalDirectStates.Recording, back.CurrentVocalDirectState);
            Assert.Equal(PelteMexActionsObj.VocalDirectButtonStates.Down, back.Record);
            Assert.Equal(PelteMexActionsObj.VocalDirectButtonStates.None, back.PlayPause);
            Assert.Equal(5000000000L, back.DictationAudioPosition);
            Assert.Equal("bob", back.User);
            Assert.Equal("PC-1", back.SessionName);
            Assert.True(back.IsInDictation);
        }

        [Fact]
        public void PcListRoundTripKeepsValues()
        {
            var pc = new VocalDirectPcInitObj("PC-1", "127.0.0.2", "bob") { ProxyServerCPUId = "CPU42" };
            var list = new VocalDirectPcInitObjList();
            list.Add(pc);

            var back = VocalDirectPcInitObjList.LoadSerializedBytes(VocalDirectPcInitObjList.SerializeToBytes(list));

            var item = Assert.Single(back.PCList);
            Assert.True(item.Equals(pc));
            Assert.Equal(("PC-1", "127.0.0.2", "bob", "CPU42"), (item.VocalDirectPcName, item.VocalDirectPcIP, item.AuthorLogon, item.ProxyServerCPUId));
        }

        [Fact]
        public void ForeignTypeIsRefused()
        {
            byte[] payload;
            using (var ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, new List<string> { "PC-1" });
                payload = ms.ToArray();
            }

            Assert.Throws<SerializationException>(() => VocalDirectPcInitObjList.LoadSerializedBytes(payload));
        }
    }
}
