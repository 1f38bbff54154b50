/*
 * Builds the reduced on-screen keypad from two parts. A layout places a caption, an input field
 * and numbered keys in pixels, and an allocation binds the same key numbers to key codes or
 * control actions. CreateReducedKeyPadCtrl pairs the two into a KeyboardCtrl, and
 * CreateReducedKeyPadForm wraps that control in a KeyboardForm. The layout is built top-down in
 * rows of keys that end at one right edge; the fifth row, the cursor keys and the caption and
 * input widths are then fitted to the size the layout reports for what is already placed. The key
 * number is the only link between layout and allocation, so any key moved or added must carry the
 * same number in both.
 */
namespace BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard
{
	public class Keyboards
	{
		static Keyboards()
		{
		}

		/// <summary>
		/// Each call builds a new layout and a new allocation, so separate controls never share
		/// these objects.
		/// </summary>
		public static KeyboardCtrl CreateReducedKeyPadCtrl()
		{
			KeyboardLayout layout = Keyboards.CreateReducedKeyPadLayout();
			KeyboardAllocation allocation = Keyboards.CreateReducedKeyPadAlloc();
			return new KeyboardCtrl(layout, allocation);
		}

		public static KeyboardForm CreateReducedKeyPadForm()
		{
			return new KeyboardForm(Keyboards.CreateReducedKeyPadCtrl());
		}

		/// <summary>
		/// Sets the key colours and font, lays out the keys with fixed pixel metrics, and only then
		/// sets the right and bottom borders.
		/// </summary>
		public static KeyboardLayout CreateReducedKeyPadLayout()
		{
			KeyboardLayout result = new KeyboardLayout();
			result.Name = "ReducedKeyPad";
			result.BackgroundColor = BRIVONOR.Lib.Gui.Styles.BRIVONORColor.Grey4;
			result.KeyDefaults.Font = BRIVONOR.Lib.Gui.Styles.BRIVONORFont.Bold.L;
			result.KeyDefaults.UpBackColor = BRIVONOR.Lib.Gui.Styles.BRIVONORColor.Grey1;
			result.KeyDefaults.DownBackColor = BRIVONOR.Lib.Gui.Styles.BRIVONORColor.White;
			result.KeyDefaults.ShadowColor1 = BRIVONOR.Lib.Gui.Styles.BRIVONORColor.Grey4;
			result.KeyDefaults.ShadowColor2 = BRIVONOR.Lib.Gui.Styles.BRIVONORColor.Grey4;
			result.KeyDefaults.TextColor = BRIVONOR.Lib.Gui.Styles.BRIVONORColor.Black;

			// keySpacing becomes the left offset, and frameSpacing becomes the top offset and the
			// right and bottom borders, all 10 px. Keys are 46 px square with 3 px gaps.
			int keySpacing = 10;
			int frameSpacing = 10;
			int spacerX = 3;
			int spacerY = 3;
			int keySize = 46;
			int offsetX = keySpacing;
			int offsetY = frameSpacing;

			// AddReducedKeyPad reads BorderWidthRight, and the border widths are assigned only
			// after it returns. Moving these assignments above this call would shift the cursor
			// keys and change the caption and input-field widths computed there.
			Keyboards.AddReducedKeyPad(result, offsetX, offsetY, keySize, spacerX, spacerY);

			result.BorderWidthRight = frameSpacing;
			result.BorderWidthBottom = frameSpacing;

			return result;
		}

		// *** Add the reduced keypad object to a keyboard layout. ***
		private static void AddReducedKeyPad(KeyboardLayout layout, int offsetX, int offsetY, int keySize, int spacerX, int spacerY)
		{
			// With keySize 46 and spacerX 3, the wider key is (3*46)/2 + 3 = 69 + 3 = 72 px and
			// the widest is 2*46 + 3 = 95 px. Each width includes inner gaps so that the rows line
			// up.
			int normalKeyWidth = keySize;
			int widerKeyWidth = (3 * keySize) / 2 + spacerX;
			int widestKeyWidth = 2 * keySize + spacerX;
			// (5*46)/2 + 2*3 = 115 + 6 = 121 px. It is used as the width of key 54, which makes
			// row 4 end at the same x as the other rows.
			int wideKeyHeight = (5 * keySize) / 2 + (2 * spacerX);
			// Width of cursor keys 200 and 201.
			int redKeyWidth = keySize;

			int x;
			int y = offsetY;

			// Caption field
			layout.Caption = new KeyboardLayout.CaptionLayout();
			layout.Caption.BackColor = BRIVONOR.Lib.Gui.Styles.BRIVONORColor.Grey1;
			layout.Caption.Font = BRIVONOR.Lib.Gui.Styles.BRIVONORFont.Bold.XXL;
			// The caption and the input field start with width 0 and are widened at the end, once
			// the key rows fix the overall width. Both caption coordinates come from offsetX,
			// which equals offsetY (10) here.
			layout.Caption.Rect = new System.Drawing.Rectangle(offsetX, offsetX, 0, 60);
			layout.Caption.TextColor = BRIVONOR.Lib.Gui.Styles.BRIVONORColor.Black;
			// y becomes 10 + 60 + 10 = 80, the top of the input field.
			y += layout.Caption.Rect.Height;
			y += 10;   // spacing

			// Input field
			layout.InputField = new KeyboardLayout.InputFieldLayout();
			layout.InputField.Font = BRIVONOR.Lib.Gui.Styles.BRIVONORFont.Bold.XXL;
			layout.InputField.Rect = new System.Drawing.Rectangle(layout.Caption.Rect.X, y, 0, keySize);
			// y becomes 80 + 46 + 10 = 136, the top of row 1.
			y += layout.InputField.Rect.Height;
			y += 10;   // spacing

			KeyboardLayout.KeyLayout key;

			x = offsetX;
			// Row 1 holds keys 1 to 14. Thirteen 46 px keys each advance x by 49, so key 14 starts
			// at 10 + 13*49 = 647. Its width of 95 + 3 = 98 ends the row at 745.
			layout.Keys.Add(key = new KeyboardLayout.KeyLayout(1, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize)));  // Row 1
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(2, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(3, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(4, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(5, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(6, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(7, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(8, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(9, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(10, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(11, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(12, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(13, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(14, new System.Drawing.Rectangle(x, y, widestKeyWidth + spacerX, keySize));
			layout.Keys.Add(key);

			// Rows step by keySize + spacerY = 49, so rows 2 to 5 start at y 185, 234, 283 and
			// 332.
			x = offsetX;
			y += keySize + spacerY;
			// Row 2 has a 72 px key 15 and twelve normal keys 16 to 27 that bring x to 673. A 72
			// px key 28 then ends the row at 745.
			key = new KeyboardLayout.KeyLayout(15, new System.Drawing.Rectangle(x, y, widerKeyWidth, keySize));     // Row 2
			layout.Keys.Add(key);
			x += widerKeyWidth + spacerX;

			key = new KeyboardLayout.KeyLayout(16, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(17, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(18, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(19, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(20, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(21, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(22, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(23, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(24, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(25, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(26, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(27, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(28, new System.Drawing.Rectangle(x, y, widerKeyWidth, keySize));
			layout.Keys.Add(key);
			x += widerKeyWidth + spacerX;

			x = offsetX;
			y += keySize + spacerY;
			// Row 3 has a 95 px key 29 and eleven normal keys 30 to 40 that reach x 647. Key 41,
			// at 98 px, ends the row at 745.
			key = new KeyboardLayout.KeyLayout(29, new System.Drawing.Rectangle(x, y, widestKeyWidth, keySize));    // Row 3
			layout.Keys.Add(key);
			x += widestKeyWidth + spacerX;

			key = new KeyboardLayout.KeyLayout(30, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(31, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(32, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(33, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(34, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(35, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(36, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(37, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(38, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(39, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(40, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(41, new System.Drawing.Rectangle(x, y, widestKeyWidth + spacerX, keySize));
			layout.Keys.Add(key);
			x += widestKeyWidth + spacerX;

			x = offsetX;
			y += keySize + spacerY;
			// Row 4 has a 72 px key 42 and eleven normal keys 43 to 53 that reach x 624. Key 54,
			// at 121 px, ends the row at 745.
			key = new KeyboardLayout.KeyLayout(42, new System.Drawing.Rectangle(x, y, widerKeyWidth, keySize));     // Row 4
			layout.Keys.Add(key);
			x += widerKeyWidth + spacerX;

			key = new KeyboardLayout.KeyLayout(43, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(44, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(45, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(46, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(47, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(48, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(49, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(50, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(51, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(52, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(53, new System.Drawing.Rectangle(x, y, normalKeyWidth, keySize));
			layout.Keys.Add(key);
			x += normalKeyWidth + spacerX;
			key = new KeyboardLayout.KeyLayout(54, new System.Drawing.Rectangle(x, y, wideKeyHeight, keySize));
			layout.Keys.Add(key);
			x += wideKeyHeight + spacerX;

			x = offsetX;
			y += keySize + spacerY;
			// Measured before any row-5 key exists, so this width covers only the first four rows.
			// The right-hand keys of row 5 are placed back from it.
			System.Drawing.Size sizeRow5 = layout.GetSize();    // Row 5
			key = new KeyboardLayout.KeyLayout(55, new System.Drawing.Rectangle(x, y, widestKeyWidth, keySize));
			layout.Keys.Add(key);// clear
			x += widestKeyWidth + spacerX;
			int widthLeft = sizeRow5.Width - x;
			// Space key 56 first stretches from x 108 to the measured width. keyClr keeps a
			// reference to it so its width can be cut back after the up, OK and cancel keys claim
			// the right end of the row.
			KeyboardLayout.KeyLayout keyClr = key = new KeyboardLayout.KeyLayout(56, new System.Drawing.Rectangle(x, y, widthLeft, keySize));
			layout.Keys.Add(key);
			widthLeft = key.Rect.Width;
			x += widthLeft + spacerX;

			// The remaining keys go right to left, 3 px apart: cancel 59 flush with the measured
			// width, then OK 58, then up 57. They are therefore added to Keys in descending number
			// order.
			x = sizeRow5.Width - widestKeyWidth;		  // cancel
			key = new KeyboardLayout.KeyLayout(59, new System.Drawing.Rectangle(x, y, widestKeyWidth, keySize));
			layout.Keys.Add(key);
			widthLeft -= widestKeyWidth + spacerX;
			x -= spacerX;
			x -= widestKeyWidth;		   // OK
			key = new KeyboardLayout.KeyLayout(58, new System.Drawing.Rectangle(x, y, widestKeyWidth, keySize));
			layout.Keys.Add(key);
			widthLeft -= widestKeyWidth + spacerX;
			x -= spacerX;
			x -= widerKeyWidth;		   // up
			key = new KeyboardLayout.KeyLayout(57, new System.Drawing.Rectangle(x, y, widerKeyWidth, keySize));
			layout.Keys.Add(key);
			widthLeft -= widerKeyWidth + spacerX;
			x -= spacerX;
			// With measured width W, widthLeft is W - 108 - 98 - 98 - 75 = W - 379. The space key
			// then ends at W - 271, three pixels left of the up key at W - 268. If W is 745, the
			// space key is 366 px wide.
			keyClr.Rect = new System.Drawing.Rectangle(keyClr.Rect.X, keyClr.Rect.Y, widthLeft, keyClr.Rect.Height);

			// Measured again with row 5 complete, so the cursor keys and the field widths fit the
			// whole key block.
			sizeRow5 = layout.GetSize();                    // input field size
			// Starts as the span from offsetX to the right border and loses 46 + 3 for each of the
			// two cursor keys.
			int widthLeftForInput = sizeRow5.Width - offsetX - layout.BorderWidthRight;   // includes cursor keys

			// Both cursor keys share the input field's top y and are placed right to left from the
			// right border: key 201, then key 200, 3 px apart.
			x = sizeRow5.Width - layout.BorderWidthRight - redKeyWidth;       // cursor right
			y = layout.InputField.Rect.Y;
			key = new KeyboardLayout.KeyLayout(201, new System.Drawing.Rectangle(x, y, redKeyWidth, keySize));
			layout.Keys.Add(key);
			widthLeftForInput -= redKeyWidth + spacerX;
			x -= spacerX;

			x -= redKeyWidth;  // cursor left
			key = new KeyboardLayout.KeyLayout(200, new System.Drawing.Rectangle(x, y, redKeyWidth, keySize));
			layout.Keys.Add(key);
			widthLeftForInput -= redKeyWidth + spacerX;
			x -= spacerX;

			// Measured once more with the cursor keys placed. The caption then reaches the right
			// border, and the input field ends at W - border - 98, which is 3 px left of the
			// cursor-left key at W - border - 95.
			sizeRow5 = layout.GetSize();
			layout.Caption.Rect = new System.Drawing.Rectangle(layout.Caption.Rect.X, layout.Caption.Rect.Y, sizeRow5.Width - layout.Caption.Rect.X - layout.BorderWidthRight, layout.Caption.Rect.Height);
			layout.InputField.Rect = new System.Drawing.Rectangle(layout.InputField.Rect.X, layout.InputField.Rect.Y, widthLeftForInput, layout.InputField.Rect.Height);
		}

		/// <summary>
		/// Maps each layout key number to what it produces. CommonKey entries carry a numeric code,
		/// and CtrlKey entries carry a label and a ControlKey action. The numbers must match those
		/// passed to KeyLayout in AddReducedKeyPad.
		/// </summary>
		public static KeyboardAllocation CreateReducedKeyPadAlloc()
		{
			KeyboardAllocation result = new KeyboardAllocation();
			result.Name = "ReducedKeyPad";
			result.Add(1, new KeyboardAllocation.CommonKey(0x29)); // ~
			result.Add(2, new KeyboardAllocation.CommonKey(0x2)); // 1
			result.Add(3, new KeyboardAllocation.CommonKey(0x3)); // 2
			result.Add(4, new KeyboardAllocation.CommonKey(0x4)); // 3
			result.Add(5, new KeyboardAllocation.CommonKey(0x5)); // 4
			result.Add(6, new KeyboardAllocation.CommonKey(0x6)); // 5
			result.Add(7, new KeyboardAllocation.CommonKey(0x7)); // 6
			result.Add(8, new KeyboardAllocation.CommonKey(0x8)); // 7
			result.Add(9, new KeyboardAllocation.CommonKey(0x9)); // 8	
			result.Add(10, new KeyboardAllocation.CommonKey(0xA)); // 9
			result.Add(11, new KeyboardAllocation.CommonKey(0xB)); // 0
			result.Add(12, new KeyboardAllocation.CommonKey(0xC)); // _
			result.Add(13, new KeyboardAllocation.CommonKey(0xD)); // +
			result.Add(14, new KeyboardAllocation.CommonKey(0xE)); // bs
			result.Add(15, new KeyboardAllocation.CtrlKey(null, ControlKey.None));
			result.Add(16, new KeyboardAllocation.CommonKey(0x10));   // Q
			result.Add(17, new KeyboardAllocation.CommonKey(0x11));   // W
			result.Add(18, new KeyboardAllocation.CommonKey(0x12));   // E
			result.Add(19, new KeyboardAllocation.CommonKey(0x13));   // R
			result.Add(20, new KeyboardAllocation.CommonKey(0x14));   // T
			result.Add(21, new KeyboardAllocation.CommonKey(0x15));   // Y
			result.Add(22, new KeyboardAllocation.CommonKey(0x16));   // U
			result.Add(23, new KeyboardAllocation.CommonKey(0x17));   // I
			result.Add(24, new KeyboardAllocation.CommonKey(0x18));   // O
			result.Add(25, new KeyboardAllocation.CommonKey(0x19));   // P
			result.Add(26, new KeyboardAllocation.CommonKey(0x1A));   // {
			result.Add(27, new KeyboardAllocation.CommonKey(0x1B));   // }
			result.Add(28, new KeyboardAllocation.CommonKey(0x2B));   // |
			result.Add(29, new KeyboardAllocation.CommonKey(0x3A)); // caps lock
			result.Add(30, new KeyboardAllocation.CommonKey(0x1E));   // A
			result.Add(31, new KeyboardAllocation.CommonKey(0x1F));   // S
			result.Add(32, new KeyboardAllocation.CommonKey(0x20));   // D
			result.Add(33, new KeyboardAllocation.CommonKey(0x21));   // F
			result.Add(34, new KeyboardAllocation.CommonKey(0x22));   // G
			result.Add(35, new KeyboardAllocation.CommonKey(0x23));   // H
			result.Add(36, new KeyboardAllocation.CommonKey(0x24));   // J
			result.Add(37, new KeyboardAllocation.CommonKey(0x25));   // K
			result.Add(38, new KeyboardAllocation.CommonKey(0x26));   // L
			result.Add(39, new KeyboardAllocation.CommonKey(0x27));   // :
			result.Add(40, new KeyboardAllocation.CommonKey(0x28));   // "
			// Enter here and OK (58) both carry ControlKey.Accept.
			result.Add(41, new KeyboardAllocation.CtrlKey("Enter", ControlKey.Accept));   // enter
			result.Add(42, new KeyboardAllocation.CommonKey(0x2A)); // shift
			result.Add(43, new KeyboardAllocation.CommonKey(0x56)); // </>
			result.Add(44, new KeyboardAllocation.CommonKey(0x2C)); // Z
			result.Add(45, new KeyboardAllocation.CommonKey(0x2D)); // X
			result.Add(46, new KeyboardAllocation.CommonKey(0x2E)); // C
			result.Add(47, new KeyboardAllocation.CommonKey(0x2F)); // V
			result.Add(48, new KeyboardAllocation.CommonKey(0x30)); // B
			result.Add(49, new KeyboardAllocation.CommonKey(0x31)); // N
			result.Add(50, new KeyboardAllocation.CommonKey(0x32)); // M
			result.Add(51, new KeyboardAllocation.CommonKey(0x33)); // <
			result.Add(52, new KeyboardAllocation.CommonKey(0x34)); // >
			result.Add(53, new KeyboardAllocation.CommonKey(0x35)); // ?
			result.Add(54, new KeyboardAllocation.CommonKey(0x36)); // shift
			// Key 55 is the 95 px key at the left of row 5.
			result.Add(55, new KeyboardAllocation.CtrlKey("Clear", ControlKey.Clear)); // clear
			result.Add(56, new KeyboardAllocation.CommonKey(0x39)); // space
			result.Add(57, new KeyboardAllocation.CommonKey(0xE048));            // up arrow
			KeyboardAllocation.CtrlKey accept = new KeyboardAllocation.CtrlKey("OK", ControlKey.Accept);
			// The 95x46 in the image name matches widestKeyWidth (2*46 + 3 = 95) by keySize 46,
			// the size of keys 58 and 59.
			accept.FileName = @"Images\Buttons\BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard.Keyboards.OkButton_95x46.png";
			result.Add(58, accept);        // OK, accept
			KeyboardAllocation.CtrlKey cancel = new KeyboardAllocation.CtrlKey("Cancel", ControlKey.Cancel);
			cancel.FileName = @"Images\Buttons\BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard.Keyboards.CancelButton_95x46.png";
			result.Add(59, cancel);       // cancel
			result.Add(100, new KeyboardAllocation.CommonKey(0xE047));
			result.Add(101, new KeyboardAllocation.CommonKey(0xE04F));
			KeyboardAllocation.CommonKey cursorLeft = new KeyboardAllocation.CommonKey(0xE04B);
			// The 46x46 images match redKeyWidth by keySize, the size of cursor keys 200 and 201.
			cursorLeft.FileName = @"Images\Buttons\BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard.Keyboards.CursorLeftButton_46x46.png";
			result.Add(200, cursorLeft);   // cursor left
			KeyboardAllocation.CommonKey cursorRight = new KeyboardAllocation.CommonKey(0xE04D);
			cursorRight.FileName = @"Images\Buttons\BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard.Keyboards.CursorRightButton_46x46.png";
			result.Add(201, cursorRight);  // cursor right
			return result;
		}
	}
}
