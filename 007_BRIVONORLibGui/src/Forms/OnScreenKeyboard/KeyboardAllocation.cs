using System;
using System.Xml.Serialization;
using System.IO;
using System.Drawing;
using System.Collections.Generic;

using BRIVONOR.Lib.Win32;
using BRIVONOR.Lib.Win32.Input;

namespace BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard
{
	/// <summary>
	/// Loads and saves through XmlSerializer, so every key type stored in a pair must be listed
	/// among the extra types given to the serializer, or its elements cannot be read or written.
	/// </summary>
	[XmlRootAttribute("Allocation")]
	public class KeyboardAllocation
	{
		private string mName;
		private KeyModifier mKeyModifiers;
		private List<KeyIdKeyAllocationsPair> mKeys;
		private int mPredArgId;
		private KeyModifier mPredArgModifier;

		public KeyboardAllocation()
		{
			mKeyModifiers = KeyModifier.None;
			mKeys = new List<KeyIdKeyAllocationsPair>();
		}
		
		/// <summary>
		/// Opens the existing file for reading and closes it even when deserialization throws; a
		/// missing file throws before the try.
		/// </summary>
		public static KeyboardAllocation FromXml(string filename)
		{ 
			Type myType = typeof(KeyboardAllocation); 
			XmlSerializer ser = new XmlSerializer(
				myType, new Type[] {
					typeof(KeyIdKeyAllocationsPair),
					typeof(KeyboardAllocation.KeyBase),
					typeof(KeyboardAllocation.CommonKey),
					typeof(KeyboardAllocation.CtrlKey),
					typeof(KeyboardAllocation.ExecKey)
				}
			); 
			
			FileStream fs = new FileStream(filename, FileMode.Open); 
			try
			{
				return (KeyboardAllocation)ser.Deserialize(fs); 
			}
			finally
			{
				fs.Close(); 
			}
		}

		[XmlIgnore]
		public KeyModifier KeyModifiers
		{
			get { return mKeyModifiers; }
			// Only a Shift change is stored and triggers a rescan; a value differing from the
			// current one in other flags only is dropped, so the getter keeps the old modifiers.
			set
			{
				/* we only care on case changes */
				if ((mKeyModifiers & KeyModifier.Shift) != (value & KeyModifier.Shift)) {
					mKeyModifiers = value;
					foreach (KeyIdKeyAllocationsPair pair in mKeys) {
						foreach (KeyboardAllocation.KeyBase keyAlloc in pair.Allocs) {
							KeyboardAllocation.CommonKey commonKeyAlloc = keyAlloc as KeyboardAllocation.CommonKey;
							if (commonKeyAlloc != null) {
								// Each common key re-derives its virtual key with the new Shift
								// state, so shifted and unshifted keys map to different key codes.
								commonKeyAlloc.UpdateKeyCode();
							}
						}
					}
				}
			}
		}

		[XmlAttribute("name")]
		public string Name
		{
			get { return mName; }
			set { mName = value;  }
		}

		/// <summary>
		/// Read-only list property: the serializer fills the existing list on load instead of
		/// replacing it.
		/// </summary>
		[XmlElement("Key")]
		public List<KeyIdKeyAllocationsPair> XmlKeys
		{
			get { return mKeys; }
		}

		/// <summary>
		/// Null allocations are ignored; allocations for the same id collect in one pair, so
		/// several modifier variants can share a key.
		/// </summary>
		public void Add(int id, KeyboardAllocation.KeyBase alloc)
		{
			if (alloc == null) {
				return;
			}

			// The predicate reads the id from a field rather than its parameter, so these lookups
			// share state and must not run concurrently.
			mPredArgId = id;
			KeyIdKeyAllocationsPair pair = mKeys.Find((KeyIdKeyAllocationsPair pair1) => {
				return pair1.Id == mPredArgId;
			});
			if (pair == null) {
				pair = new KeyIdKeyAllocationsPair(id);
				mKeys.Add (pair);
			}

			pair.Allocs.Add(alloc);
		}

		public KeyboardAllocation.KeyBase GetKeyAllocation(int id, KeyModifier mod)
		{
			mPredArgId = id;
			KeyIdKeyAllocationsPair pair = mKeys.Find((KeyIdKeyAllocationsPair pair2) => {
				return pair2.Id == mPredArgId;
			});
			if (pair == null) {
				return null;
			}

			// The requested modifiers are masked by the pair's mask before the exact match, so
			// flags outside the mask do not prevent a match; the first matching allocation wins.
			mPredArgModifier = (mod & pair.ModifierMask);
			KeyboardAllocation.KeyBase alloc = pair.Allocs.Find((KeyboardAllocation.KeyBase keyAlloc) => {
				return keyAlloc.ModifierMatch == mPredArgModifier;
			});

			return alloc;
		}
		
		/// <summary>
		/// Returns the pair's own list, not a copy, so changes by the caller alter this allocation;
		/// null when the id is unknown.
		/// </summary>
		public List<KeyboardAllocation.KeyBase> GetKeyAllocations(int id)
		{
			mPredArgId = id;
			KeyIdKeyAllocationsPair pair = mKeys.Find((KeyIdKeyAllocationsPair pair3) => {
				return pair3.Id == mPredArgId;
			});
			if (pair != null) {
				return pair.Allocs;
			}

			return null;
		}
		
		
		public void Save(string filename)
		{
			Type myType = typeof(KeyboardAllocation); 
			XmlSerializer ser = new XmlSerializer(
				myType, new Type[] {
					typeof(KeyIdKeyAllocationsPair),
					typeof(KeyboardAllocation.KeyBase),
					typeof(KeyboardAllocation.CommonKey),
					typeof(KeyboardAllocation.CtrlKey),
					typeof(KeyboardAllocation.ExecKey)
				}
			);
			// FileMode.Create truncates an existing file before writing.
			FileStream fs = new FileStream(filename, FileMode.Create); 
			try
			{
				ser.Serialize(fs, this); 
			}
			finally
			{
				fs.Close(); 
			}
		}
		
		[XmlRoot("KeyBase")]
		public class KeyBase
		{
			private string mCaption;
			/// <summary>
			/// Stays null unless set from elsewhere in the assembly; then CommonKey treats Shift as
			/// off.
			/// </summary>
			internal KeyboardAllocation mKeyboardAllocation;
			private KeyModifier mModifierMatch;
			
			private string mImageFileName;
			private Image mImage;
			private bool mLoadingImageFailed;
			
			public KeyBase()
			{
				mModifierMatch = KeyModifier.None;
				
				mImageFileName = null;
				mImage = null;
				mLoadingImageFailed = false;
				mKeyboardAllocation = null;
			}
			
			public KeyBase (string caption)
			{
				mCaption = caption;
				mModifierMatch = KeyModifier.None;
				
				mImageFileName = null;
				mImage = null;
				mLoadingImageFailed = false;
				mKeyboardAllocation = null;
			}

			[XmlAttribute("caption")]
			public string Caption
			{
				get { return mCaption; }
				set { mCaption = value; }
			}

			[XmlAttribute("modifier_match")]
			public KeyModifier ModifierMatch
			{
				get { return mModifierMatch; }
				set { mModifierMatch = value; }
			}

			[XmlAttribute("image_file_name")]
			public string FileName
			{
				get { return mImageFileName; }
				set 
				{ 
					// A new file name clears the cached image and the failure flag so the next
					// Image access retries loading.
					mImageFileName = value;
					mLoadingImageFailed = false;
					mImage = null;
				}
			}

			[XmlIgnore]
			public Image Image
			{
				get
				{
					// Loads lazily once; after a failure the flag stops further attempts and the
					// getter returns null until FileName changes.
					if (mImage == null && !mLoadingImageFailed) {
						try
						{
							mImage = null;
							mImage = Image.FromFile(FileName);
						}
						catch
						{
							mLoadingImageFailed = true;
						}
					}
					return mImage;
				}
			}
		}

		[XmlRoot("CommonKey")]
		public class CommonKey : KeyboardAllocation.KeyBase
		{
			private uint mScanCode;
			private VK mKeyCode;
			
			public CommonKey()
			{
				mScanCode = 0;
				mKeyCode = VK.NONE;
			}
			
			public CommonKey(uint code)
			{
				mScanCode = code;
				UpdateKeyCode();
			}

			[XmlAttribute("code")]
			public uint ScanCode
			{
				get { return mScanCode; }
				set 
				{
					if (mScanCode != value) {
						mScanCode = value;
						UpdateKeyCode(); 
					}
				}
			}

			[XmlIgnore]
			public VK KeyCode
			{
				get { return mKeyCode; }
			}

			internal void UpdateKeyCode()
			{
				if (mScanCode < 0) {
					mKeyCode = VK.NONE;
				} else {
					// Shift comes from the owning allocation; without an owner the unshifted
					// mapping is used.
					bool shift = (mKeyboardAllocation != null)? (mKeyboardAllocation.KeyModifiers & KeyModifier.Shift) == KeyModifier.Shift : false;
					mKeyCode = BRIVONOR.Lib.Win32.Input.KeyboardLayout.Current.GetVirtualKeyByScanCode(mScanCode, shift);
				}
			}
		}

		[XmlRoot("ControlKey")]
		public class CtrlKey : KeyboardAllocation.KeyBase
		{
			private ControlKey mCtrlKey;

			public CtrlKey()
			{
				mCtrlKey = ControlKey.None;
			}

			public CtrlKey(string caption, ControlKey ctrlKey) : base (caption)
			{
				mCtrlKey = ctrlKey;
			}

			[XmlAttribute("ctrlkey")]
			public ControlKey ControlKey
			{
				get { return mCtrlKey; }
				set { mCtrlKey = value; }
			}
		}

		[XmlRoot("ExecKey")]
		public class ExecKey : KeyboardAllocation.KeyBase
		{
			private string mExecuteableFileName;

			public ExecKey()
			{
				mExecuteableFileName = null;
			}

			public ExecKey(string caption, string filename) : base (caption)
			{
				mExecuteableFileName = filename;
			}

			[XmlAttribute("exec_file")]
			public string ExecuteableFileName
			{
				get { return mExecuteableFileName; }
				set { mExecuteableFileName = value; }
			}
		}
	}
}
