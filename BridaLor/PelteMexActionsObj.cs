/*
 * Holds a snapshot of a dictation device's controls and session: the state of each button, the
 * current device state and modes, positions and lengths of the dictation and instruction audio,
 * the text with its selection, and user, version and session strings. The snapshot turns into
 * bytes and back through BinaryFormatter, using ISerializable so each field is stored under a
 * fixed name. A parent class wraps one snapshot and gzip-compresses its bytes, so bytes from each
 * class must go back through that same class's loader. Every loader sets AllowedTypesBinder before
 * reading.
 */
using System;
using System.Runtime.Serialization;

namespace BridaLor
{
	[Serializable]
	public class PelteMexActionsObj : ISerializable
	{
	
		/// <summary>
		/// Members take implicit values from 0 in declaration order (Dictation is 0, Instruction is
		/// 1), and serialized data carries those numbers, so inserting or reordering members in any
		/// of these enums changes how stored or received bytes read.
		/// </summary>
		public enum VocalDirectDictationModes
		{
			Dictation,
			Instruction
		}

		public enum RecognitionTypes
		{
			Online,
			Batch,
			DigitalDication,
			Correction
		}

		public enum VocalDirectRecModes
		{
			Insertion,
			Overwrite
		}

		/// <summary>
		/// None is 2 here, not the default 0 (which is Down), so each button field below is
		/// initialized to None explicitly.
		/// </summary>
		public enum VocalDirectButtonStates
		{
			Down,
			Up,
			None

		}

		/// <summary>
		/// CurrentVocalDirectState starts at InactiveIdle (1) through its initializer; an
		/// uninitialized value of 0 would read as ActiveIdle.
		/// </summary>
		public enum VocalDirectStates
		{
			ActiveIdle,
			InactiveIdle,
			Recording,
			Playing,
			FastForwarding,
			FastRewinding,
			RecordingPause,
			NotReady,
			LoggedOff,
			Connecting,
			RecordingAsked,
			PauseAsked,
			ControlMode,
			IncompatibleElement,
			AlreadyConnected,
			Ready
		}

		public enum AudioFeedBacks
		{
			PC,
			Mobile,
			RecordOnMobile
		}

		public enum AudioFormats
		{
			PCM,
			SPEEX,
			VORBIS,
			AAC
		}

		/// <summary>
		/// Field initializers run before every constructor; the full and deserialization
		/// constructors then overwrite each field except Locked.
		/// </summary>
		public VocalDirectButtonStates PlayPause = VocalDirectButtonStates.None;
		public VocalDirectButtonStates Record = VocalDirectButtonStates.None;
		public VocalDirectButtonStates FastForward = VocalDirectButtonStates.None;
		public VocalDirectButtonStates FastRewind = VocalDirectButtonStates.None;
		public VocalDirectButtonStates Delete = VocalDirectButtonStates.None;
		public VocalDirectButtonStates Send = VocalDirectButtonStates.None;
		public VocalDirectButtonStates New = VocalDirectButtonStates.None;
		public VocalDirectButtonStates InsertOverWrite = VocalDirectButtonStates.None;
		public VocalDirectButtonStates InstructionDictation = VocalDirectButtonStates.None;
		public VocalDirectButtonStates F1 = VocalDirectButtonStates.None;
		public VocalDirectButtonStates F2 = VocalDirectButtonStates.None;
		public VocalDirectButtonStates F3 = VocalDirectButtonStates.None;
		public VocalDirectStates CurrentVocalDirectState = VocalDirectStates.InactiveIdle;
		public VocalDirectButtonStates Cancel = VocalDirectButtonStates.None;
		/// <summary>
		/// Locked is neither a constructor parameter nor a serialized entry, so it is false after
		/// construction or loading, and its value is lost in a byte round trip.
		/// </summary>
		public bool Locked;
		/// <summary>
		/// Without an initializer this starts at Dictation, the 0 member; likewise
		/// CurrentVocalDirectRecMode starts at Insertion, AudioFormat at PCM, AudioFeedBack at PC
		/// and RecognitionType at Online.
		/// </summary>
		public VocalDirectDictationModes CurrentVocalDirectDictationMode;
		public VocalDirectRecModes CurrentVocalDirectRecMode;
		/// <summary>
		/// The full constructor fills these four longs from int parameters, so through it they
		/// reach only int.MaxValue, while deserialization reads full long values.
		/// </summary>
		public long DictationAudioPosition;
		public long DictationAudioLength;
		public long InstructionAudioPosition;
		public long InstructionAudioLength;
		public string DictationTitle = string.Empty;
		public bool IsPushtoTalk;
		public AudioFormats AudioFormat;
		public AudioFeedBacks AudioFeedBack;
		public bool IsInDictation;
		public string DictationFullText = string.Empty;
		public int SelectionStart;
		public int SelectionLength;
		public bool IsWorkFlowDictation;
		public string User = string.Empty;
		public string VersionVocalDirect = string.Empty;
		public string VersionPelteMex = string.Empty;
		public VocalDirectButtonStates AudioPositionChanged = VocalDirectButtonStates.None;
	    public string SessionName = string.Empty;
	    public RecognitionTypes RecognitionType;

		public PelteMexActionsObj() { }

		/// <summary>
		/// Copies each argument into the field of the same name and leaves Locked false. Strings
		/// are stored as passed, so a null argument replaces the empty-string initializer.
		/// </summary>
		public PelteMexActionsObj(VocalDirectDictationModes _CurrentVocalDirectDictationMode, VocalDirectRecModes _CurrentVocalDirectRecMode, VocalDirectStates _CurrentVocalDirectState,
			VocalDirectButtonStates _PlayPause, VocalDirectButtonStates _Record, VocalDirectButtonStates _FastForward,
			VocalDirectButtonStates _FastRewind, VocalDirectButtonStates _Delete, VocalDirectButtonStates _Send, VocalDirectButtonStates _New,
			VocalDirectButtonStates _InsertOverWrite, VocalDirectButtonStates _InstructionDictation, int _DictationAudioPosition, int _DictationAudioLength, int _InstructionAudioPosition,
			int _InstructionAudioLength, string _DictationTitle, bool _IsPushtoTalk, VocalDirectButtonStates _F1, VocalDirectButtonStates _F2,
			VocalDirectButtonStates _F3, AudioFormats _AudioFormat, AudioFeedBacks _AudioFeedBack, bool _IsInDictation,
			string _DictationFullText, int _SelectionStart, int _SelectionLength, bool _IsWorkFlowDictation, string _User, string _VersionVocalDirect,
			string _VersionPelteMex, VocalDirectButtonStates _Cancel, VocalDirectButtonStates _AudioPositionChanged, string _SessionName, RecognitionTypes _RecognitionType)
		{
			CurrentVocalDirectDictationMode = _CurrentVocalDirectDictationMode;
			CurrentVocalDirectRecMode = _CurrentVocalDirectRecMode;
			CurrentVocalDirectState = _CurrentVocalDirectState;
			PlayPause = _PlayPause;
			Record = _Record;
			FastForward = _FastForward;
			FastRewind = _FastRewind;
			Delete = _Delete;
			Send = _Send;
			New = _New;
			InsertOverWrite = _InsertOverWrite;
			InstructionDictation = _InstructionDictation;
			F1 = _F1;
			F2 = _F2;
			F3 = _F3;
			DictationAudioPosition = _DictationAudioPosition;
			DictationAudioLength = _DictationAudioLength;
			InstructionAudioPosition = _InstructionAudioPosition;
			InstructionAudioLength = _InstructionAudioLength;
			DictationTitle = _DictationTitle;
			IsPushtoTalk = _IsPushtoTalk;
			AudioFormat = _AudioFormat;
			AudioFeedBack = _AudioFeedBack;
			IsInDictation = _IsInDictation;
			DictationFullText = _DictationFullText;
			SelectionStart = _SelectionStart;
			SelectionLength = _SelectionLength;
			IsWorkFlowDictation = _IsWorkFlowDictation;
			User = _User;
			VersionVocalDirect = _VersionVocalDirect;
			VersionPelteMex = _VersionPelteMex;
			Cancel = _Cancel;
			AudioPositionChanged = _AudioPositionChanged;
		    SessionName = _SessionName;
		    RecognitionType = _RecognitionType;
		}

		/// <summary>
		/// Rebuilds the object from the name-keyed entries written by GetObjectData. Each GetValue
		/// needs its key present, so data lacking any one of these names, such as bytes from a type
		/// that wrote fewer entries, throws a SerializationException rather than leaving a default.
		/// </summary>
		public PelteMexActionsObj(SerializationInfo info, StreamingContext ctxt)
		{

			CurrentVocalDirectDictationMode = (VocalDirectDictationModes)info.GetValue("CurrentVocalDirectDictationMode", typeof(VocalDirectDictationModes));
			CurrentVocalDirectRecMode = (VocalDirectRecModes)info.GetValue("CurrentVocalDirectRecMode", typeof(VocalDirectRecModes));
			CurrentVocalDirectState = (VocalDirectStates)info.GetValue("CurrentVocalDirectState", typeof(VocalDirectStates));
			PlayPause = (VocalDirectButtonStates)info.GetValue("PlayPause", typeof(VocalDirectButtonStates));
			Record = (VocalDirectButtonStates)info.GetValue("Record", typeof(VocalDirectButtonStates));
			FastForward = (VocalDirectButtonStates)info.GetValue("FastForward", typeof(VocalDirectButtonStates));
			FastRewind = (VocalDirectButtonStates)info.GetValue("FastRewind", typeof(VocalDirectButtonStates));
			Delete = (VocalDirectButtonStates)info.GetValue("Delete", typeof(VocalDirectButtonStates));
			Send = (VocalDirectButtonStates)info.GetValue("Send", typeof(VocalDirectButtonStates));
			New = (VocalDirectButtonStates)info.GetValue("New", typeof(VocalDirectButtonStates));
			InsertOverWrite = (VocalDirectButtonStates)info.GetValue("InsertOverWrite", typeof(VocalDirectButtonStates));
			InstructionDictation = (VocalDirectButtonStates)info.GetValue("InstructionDictation", typeof(VocalDirectButtonStates));
			F1 = (VocalDirectButtonStates)info.GetValue("F1", typeof(VocalDirectButtonStates));
			F2 = (VocalDirectButtonStates)info.GetValue("F2", typeof(VocalDirectButtonStates));
			F3 = (VocalDirectButtonStates)info.GetValue("F3", typeof(VocalDirectButtonStates));
			DictationAudioPosition = (long)info.GetValue("DictationAudioPosition", typeof(long));
			DictationAudioLength = (long)info.GetValue("DictationAudioLength", typeof(long));
			InstructionAudioPosition = (long)info.GetValue("InstructionAudioPosition", typeof(long));
			InstructionAudioLength = (long)info.GetValue("InstructionAudioLength", typeof(long));
			DictationTitle = (string)info.GetValue("DictationTitle", typeof(string));
			IsPushtoTalk = (bool)info.GetValue("IsPushtoTalk", typeof(bool));
			AudioFormat = (AudioFormats)info.GetValue("AudioFormat", typeof(AudioFormats));
			AudioFeedBack = (AudioFeedBacks)info.GetValue("AudioFeedBack", typeof(AudioFeedBacks));
			IsInDictation = (bool)info.GetValue("IsInDictation", typeof(bool));
			DictationFullText = (string)info.GetValue("DictationFullText", typeof(string));
			SelectionStart = (int)info.GetValue("SelectionStart", typeof(int));
			SelectionLength = (int)info.GetValue("SelectionLength", typeof(int));
			IsWorkFlowDictation = (bool)info.GetValue("IsWorkFlowDictation", typeof(bool));
			User = (string)info.GetValue("User", typeof(string));
			VersionVocalDirect = (string)info.GetValue("VersionVocalDirect", typeof(string));
			VersionPelteMex = (string)info.GetValue("VersionPelteMex", typeof(string));
			Cancel = (VocalDirectButtonStates)info.GetValue("Cancel", typeof(VocalDirectButtonStates));
			AudioPositionChanged = (VocalDirectButtonStates)info.GetValue("AudioPositionChanged", typeof(VocalDirectButtonStates));
		    SessionName = (string) info.GetValue("SessionName", typeof (string));
		    RecognitionType = (RecognitionTypes) info.GetValue("RecognitionType", typeof (RecognitionTypes));
		}

		/// <summary>
		/// Writes each field under the key the deserialization constructor reads. Entries are found
		/// by name, so their order does not matter, but a renamed or added field must change both
		/// methods together.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{


			info.AddValue("CurrentVocalDirectDictationMode", CurrentVocalDirectDictationMode);
			info.AddValue("CurrentVocalDirectRecMode", CurrentVocalDirectRecMode);
			info.AddValue("CurrentVocalDirectState", CurrentVocalDirectState);
			info.AddValue("PlayPause", PlayPause);
			info.AddValue("Record", Record);
			info.AddValue("FastForward", FastForward);
			info.AddValue("FastRewind", FastRewind);
			info.AddValue("Delete", Delete);
			info.AddValue("Send", Send);
			info.AddValue("New", New);
			info.AddValue("InsertOverWrite", InsertOverWrite);
			info.AddValue("InstructionDictation", InstructionDictation);
			info.AddValue("F1", F1);
			info.AddValue("F2", F2);
			info.AddValue("F3", F3);
			info.AddValue("DictationAudioPosition", DictationAudioPosition);
			info.AddValue("DictationAudioLength", DictationAudioLength);
			info.AddValue("InstructionAudioPosition", InstructionAudioPosition);
			info.AddValue("InstructionAudioLength", InstructionAudioLength);
			info.AddValue("DictationTitle", DictationTitle);
			info.AddValue("IsPushtoTalk", IsPushtoTalk);
			info.AddValue("AudioFormat", AudioFormat);
			info.AddValue("AudioFeedBack", AudioFeedBack);
			info.AddValue("IsInDictation", IsInDictation);
			info.AddValue("DictationFullText", DictationFullText);
			info.AddValue("SelectionStart", SelectionStart);
			info.AddValue("SelectionLength", SelectionLength);
			info.AddValue("IsWorkFlowDictation", IsWorkFlowDictation);

			info.AddValue("User", User);
			info.AddValue("VersionVocalDirect", VersionVocalDirect);
			info.AddValue("VersionPelteMex", VersionPelteMex);
			info.AddValue("Cancel", Cancel);
			info.AddValue("AudioPositionChanged", AudioPositionChanged);
            info.AddValue("SessionName", SessionName);
		    info.AddValue("RecognitionType", RecognitionType);
		}

		/// <summary>
		/// The output is not compressed, unlike PelteMexActionsObjParent.SerializeToBytes. The
		/// matching LoadSerializedBytes must therefore be used, not the parent's.
		/// </summary>
		public static byte[] SerializeToBytes(PelteMexActionsObj pelteMexActionsObj)
		{
			// ToArray copies only the bytes written, not the stream's spare capacity.
			using (var ms = new System.IO.MemoryStream())
			{
				var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				formatter.Serialize(ms, pelteMexActionsObj);
				return ms.ToArray();
			}



		}

		/// <summary>
		/// A null array returns null; bytes whose root object is another allowed type, such as a
		/// parent wrapper, also return null through the as cast.
		/// </summary>
		public static PelteMexActionsObj LoadSerializedBytes(byte[] arrBytes)
		{
			if (arrBytes == null)
				return null;
			using (var ms = new System.IO.MemoryStream(arrBytes))
			{
				var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
				// Set before Deserialize so every type name in the stream passes through the
				// binder, which throws a SerializationException for anything outside its rules and
				// makes the whole load fail.
				formatter.Binder = new AllowedTypesBinder();
				return formatter.Deserialize(ms) as PelteMexActionsObj;
			}


		}
	}

	/// <summary>
	/// Wraps one snapshot in a single named entry; its bytes differ from the child's own format
	/// because they are gzip-compressed.
	/// </summary>
	[Serializable]
	public class PelteMexActionsObjParent : ISerializable
	{
		public PelteMexActionsObj ChildAction;

		public PelteMexActionsObjParent() { }

		public PelteMexActionsObjParent(PelteMexActionsObj _ChildAction)
		{
			ChildAction = _ChildAction;
		}

		public PelteMexActionsObjParent(SerializationInfo info, StreamingContext ctxt)
		{

			// A wrapper saved with a null child comes back with a null ChildAction.
			ChildAction = (PelteMexActionsObj)info.GetValue("ChildAction", typeof(PelteMexActionsObj));

		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{


			// The child is written through its own GetObjectData, so its keys travel inside this
			// entry.
			info.AddValue("ChildAction", ChildAction);

		}

		public static byte[] SerializeToBytes(PelteMexActionsObjParent pelteMexActionsObjParent)
		{
			using (var ms = new System.IO.MemoryStream())
			{
				// Disposing the GZipStream at the end of this block writes its last compressed
				// block and trailer, and also closes ms.
				using (var zs = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress))
				{
					var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
					formatter.Serialize(zs, pelteMexActionsObjParent);
				

				}
	

				// Runs after the GZipStream is disposed, so the array holds the complete gzip
				// data; ToArray still works on the closed MemoryStream.
				return ms.ToArray();
			}



		}

		/// <summary>
		/// The input must be gzip data. Uncompressed bytes from
		/// PelteMexActionsObj.SerializeToBytes throw here. As elsewhere, a null array or a
		/// different root type returns null.
		/// </summary>
		public static PelteMexActionsObjParent LoadSerializedBytes(byte[] arrBytes)
		{
			if (arrBytes == null)
				return null;
			using (var ms = new System.IO.MemoryStream(arrBytes))
			{
				// Decompresses as the formatter reads, so the payload is not expanded into a
				// separate buffer first.
				using (var zs = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Decompress))
				{
					var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
					// The binder rule applies to every type inside the compressed stream,
					// including the wrapped child.
					formatter.Binder = new AllowedTypesBinder();
					return formatter.Deserialize(zs) as PelteMexActionsObjParent;
				}
			}


		}
	}
}
