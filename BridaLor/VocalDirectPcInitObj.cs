/*
 * Same record as PelteMexInitObj with a Guid identity added: the public constructor assigns a
 * fresh Guid, serialization keeps it, and Equals compares records by it alone. A list wrapper
 * holds these records, and both classes convert to uncompressed BinaryFormatter bytes, loading
 * through AllowedTypesBinder.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BridaLor
{
	[Serializable]
	public class VocalDirectPcInitObj : ISerializable
	{

		public Guid UniqueID = Guid.Empty;
		public string VocalDirectPcName = string.Empty;
		public string VocalDirectPcIP = string.Empty;
		public string AuthorLogon = string.Empty;
		public string ProxyServerCPUId = string.Empty;


		public VocalDirectPcInitObj(string _VocalDirectPcName, string _VocalDirectPcIP, string _AuthorLogon)
		{
			// Each call makes a new id, so two records built from the same name, IP and logon are
			// still unequal under Equals.
			UniqueID = Guid.NewGuid();
			VocalDirectPcName = _VocalDirectPcName;
			VocalDirectPcIP = _VocalDirectPcIP;
			AuthorLogon = _AuthorLogon;

		}

		public VocalDirectPcInitObj(SerializationInfo info, StreamingContext ctxt)
		{

			// The binder's System.Guid rule covers this entry.
			UniqueID = (Guid)info.GetValue("UniqueID", typeof(Guid));
			VocalDirectPcName = (string)info.GetValue("VocalDirectPcName", typeof(string));
			VocalDirectPcIP = (string)info.GetValue("VocalDirectPcIP", typeof(string));
			AuthorLogon = (string)info.GetValue("AuthorLogon", typeof(string));

			// Read here like the other fields, though the public constructor never sets it.
			ProxyServerCPUId = (string)info.GetValue("ProxyServerCPUId", typeof(string));
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{

			info.AddValue("UniqueID", UniqueID);
			info.AddValue("VocalDirectPcName", VocalDirectPcName);
			info.AddValue("VocalDirectPcIP", VocalDirectPcIP);


			info.AddValue("AuthorLogon", AuthorLogon);
			info.AddValue("ProxyServerCPUId", ProxyServerCPUId);
		}


		public static byte[] SerializeToBytes(VocalDirectPcInitObj vocalDirectPcInitObj)
		{
			using (var ms = new System.IO.MemoryStream())
			{
				var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				formatter.Serialize(ms, vocalDirectPcInitObj);
				return ms.ToArray();
			}

	
		}

		public static VocalDirectPcInitObj LoadSerializedBytes(byte[] arrBytes)
		{
			if (arrBytes == null)
				return null;
			using (var ms = new System.IO.MemoryStream(arrBytes))
			{
				var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				formatter.Binder = new AllowedTypesBinder();
				return formatter.Deserialize(ms) as VocalDirectPcInitObj;
			}


		}

        /// <summary>
        /// True exactly when both UniqueID values match; names, IP, logon and CPU id are ignored,
        /// so a reloaded copy equals its source. This overload does not override Object.Equals and
        /// the class does not implement IEquatable, so List methods such as Contains or Remove
        /// compare by reference, not through this method.
        /// </summary>
        public bool Equals(VocalDirectPcInitObj obj)
        {
            if (obj.UniqueID == UniqueID)
                return true;
            return false;

        }
	}


	[Serializable]
	public class VocalDirectPcInitObjList : ISerializable
	{
		public List<VocalDirectPcInitObj> PCList = new List<VocalDirectPcInitObj>();


		public VocalDirectPcInitObjList()
		{

		}
		public VocalDirectPcInitObjList(List<VocalDirectPcInitObj> _PCList)
		{
			// As with the other list wrapper, this keeps the caller's list object; a null argument
			// makes Add throw.
			PCList = _PCList;

		}
		public void Add(VocalDirectPcInitObj vocalDirectPcInitObj)
		{
			PCList.Add(vocalDirectPcInitObj);
		}

		public VocalDirectPcInitObjList(SerializationInfo info, StreamingContext ctxt)
		{

			// Restores every record with its stored Guid, so ids in the list match those of the
			// records that were saved.
			PCList = (List<VocalDirectPcInitObj>)info.GetValue("PCList", typeof(List<VocalDirectPcInitObj>));

		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{

			info.AddValue("PCList", PCList);

		}


		public static byte[] SerializeToBytes(VocalDirectPcInitObjList vocalDirectPcInitObjList)
		{
			using (var ms = new System.IO.MemoryStream())
			{
				var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				formatter.Serialize(ms, vocalDirectPcInitObjList);
				return ms.ToArray();
			}



		}

		public static VocalDirectPcInitObjList LoadSerializedBytes(byte[] arrBytes)
		{
			if (arrBytes == null)
				return null;
			using (var ms = new System.IO.MemoryStream(arrBytes))
			{
				var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				formatter.Binder = new AllowedTypesBinder();
				return formatter.Deserialize(ms) as VocalDirectPcInitObjList;
			}


		}
	}
}
