using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using BRIVONOR.Lib.Win32.Input;

namespace BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard
{
  /// <summary>
  /// Struktur um die Key-Id mit den Key-Belegungen zu kombinieren.
  /// </summary>
  [XmlRoot("KeyIdKeyAllocationPair")]
  public class KeyIdKeyAllocationsPair
  {
    /// <summary>
    /// Die Key-Id
    /// </summary>
    [XmlAttribute("id")]
    public int Id;

    /// <summary>
    /// welche Modifier für die Belegungen verständlich sind
    /// </summary>
    [XmlAttribute("modifier_mask")]
    public KeyModifier ModifierMask;

    /// <summary>
    /// die Liste der Belegungsinformationen, z.B. große und kleine Buchstaben
    /// </summary>
    [XmlElement("Alloc")]
    public List<KeyboardAllocation.KeyBase> Allocs;

    /// <summary>
    /// XML-Ctor
    /// </summary>
    public KeyIdKeyAllocationsPair() { }

    public KeyIdKeyAllocationsPair(int id)
    {
      // Starts with no modifiers and an empty allocation list.
      this.Id = id;
      this.ModifierMask = KeyModifier.None;
      this.Allocs = new List<KeyboardAllocation.KeyBase>();
    }

    public KeyIdKeyAllocationsPair(
      int id, 
      KeyModifier modifierMask,
      List<KeyboardAllocation.KeyBase> keys)
    {
      this.Id = id;
      this.ModifierMask = modifierMask;
      // The list is stored as given, not copied; later changes by the caller show up here.
      this.Allocs = keys;
    }
  }
}
