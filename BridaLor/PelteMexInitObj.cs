/*
 * Carries a PC name, an IP string, a logon and a CPU id string in one record, plus a list wrapper
 * of those records. Both convert to uncompressed BinaryFormatter bytes and back, with loads
 * filtered by AllowedTypesBinder, whose generic list rule lets the wrapper's List<PelteMexInitObj>
 * load.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BridaLor
{
	[Serializable]
	public class PelteMexInitObj : ISerializable
	{


		public string VocalDirectPcName = string.Empty;
		public string VocalDirectPcIP = string.Empty;
		public string AuthorLogon = string.Empty;
		public string ProxyServerCPUId = string.Empty;


		/// <summary>
		/// Leaves ProxyServerCPUId at its empty-string initializer; that field is set only by
		/// loading or by direct assignment.
		/// </summary>
		public PelteMexInitObj(string _VocalDirectPcName, string _VocalDirectPcIP, string _AuthorLogon)
		{
			VocalDirectPcName = _VocalDirectPcName;
			VocalDirectPcIP = _VocalDirectPcIP;
			AuthorLogon = _AuthorLogon;

		}

		/// <summary>
		/// Each of the four keys must be present or GetValue throws a SerializationException.
		/// </summary>
		public PelteMexInitObj(SerializationInfo info, StreamingContext ctxt)
		{

			VocalDirectPcName = (string)info.GetValue("VocalDirectPcName", typeof(string));
			VocalDirectPcIP = (string)info.GetValue("VocalDirectPcIP", typeof(string));
			AuthorLogon = (string)info.GetValue("AuthorLogon", typeof(string));

			ProxyServerCPUId = (string)info.GetValue("ProxyServerCPUId", typeof(string));
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{


			// Write order differs from the read order in the constructor, which is harmless
			// because entries are looked up by name.
			info.AddValue("VocalDirectPcIP", VocalDirectPcIP);
			info.AddValue("VocalDirectPcName", VocalDirectPcName);


			info.AddValue("AuthorLogon", AuthorLogon);
			info.AddValue("ProxyServerCPUId", ProxyServerCPUId);
		}


		public static byte[] SerializeToBytes(PelteMexInitObj pelteMexInitObj)
		{
			using (var ms = new System.IO.MemoryStream())
			{
				var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				formatter.Serialize(ms, pelteMexInitObj);
				return ms.ToArray();
			}



		}

		public static PelteMexInitObj LoadSerializedBytes(byte[] arrBytes)
		{
			if (arrBytes == null)
				return null;
			using (var ms = new System.IO.MemoryStream(arrBytes))
			{
				var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				formatter.Binder = new AllowedTypesBinder();
				return formatter.Deserialize(ms) as PelteMexInitObj;
			}


		}
	}

	[Serializable]
	public class PelteMexInitObjList : ISerializable
	{
		public List<PelteMexInitObj> MikeList = new List<PelteMexInitObj>();


		public PelteMexInitObjList()
		{

		}
		public PelteMexInitObjList(List<PelteMexInitObj> _MikeList)
		{
			// Stores the caller's list itself, not a copy, so later changes on either side show in
			// both; a null argument leaves MikeList null and Add then throws.
			MikeList = _MikeList;

		}

		public void Add(PelteMexInitObj pelteMexInitObj)
		{
			MikeList.Add(pelteMexInitObj);
		}

		public PelteMexInitObjList(SerializationInfo info, StreamingContext ctxt)
		{

			// The whole list, with each record's own entries, is read back as one value.
			MikeList = (List<PelteMexInitObj>)info.GetValue("MikeList", typeof(List<PelteMexInitObj>));

		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{

			info.AddValue("MikeList", MikeList);

		}


		public static byte[] SerializeToBytes(PelteMexInitObjList pelteMexInitObjList)
		{
			using (var ms = new System.IO.MemoryStream())
			{
				var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				formatter.Serialize(ms, pelteMexInitObjList);
				return ms.ToArray();
			}



		}

		public static PelteMexInitObjList LoadSerializedBytes(byte[] arrBytes)
		{
			if (arrBytes == null)
				return null;
			using (var ms = new System.IO.MemoryStream(arrBytes))
			{
				var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				formatter.Binder = new AllowedTypesBinder();
				return formatter.Deserialize(ms) as PelteMexInitObjList;
			}


		}
	}
}
