/*
 * Per-plane image arithmetic, copying, type conversion, filtering, resizing and Fourier-spectrum
 * routines for BrivonorImage, with every pixel loop handed to ipp/ippi native calls one plane at a
 * time. Most public methods check their inputs, open a BrivonorImage.Operation scope that receives
 * the sources by ref together with the destination, then loop over dst.NumPlanes and pick the byte
 * or float native routine from the source PixelType. Simple cases are passed on: identity
 * conversions fall back to Copy, the derivative methods build a kernel for the filter routines,
 * and the correlation methods chain forward transform, conjugate spectrum product, DC clearing and
 * inverse transform. FourierTransformData keeps native FFT or DFT specs and a work buffer that
 * Init sizes for one image size and reuses until the size changes.
 */
namespace BRIVONOR.ImageProcessing
{
    using System;
    using BRIVONOR.ImageProcessing.Ipp;
    using System.Diagnostics;

    public static partial class Img
    {
        /// <summary>
        /// Multiplies every plane by a constant inside an Operation scope. Plane i uses value[i],
        /// and value[0] when fewer values than planes are given, so a three-plane image with value
        /// {2} doubles all three planes. Byte sources go through a fixed-point multiply with a
        /// power-of-two scale factor. Float sources use a plain float multiply that takes any v.
        /// </summary>
        public static unsafe void MulConstant(BrivonorImage src, BrivonorImage dst, params float[] value)
        {
            int n = value.Length;
            if (n == 0) throw new ArgumentException("Value array is empty.");

            using (BrivonorImage.Operation op = new BrivonorImage.Operation(ref src, dst, true))
            {
                for (int i = 0; i < dst.NumPlanes; i++)
                {
                    // Fallback to the first value: with value {1, 3} and four planes, planes 0 to
                    // 3 use 1, 3, 1, 1.
                    float v = value[(i < n) ? i : 0];

                    if (src.PixelType == PixelType.Byte)
                    {
                        // The scale below takes log2 of v, which has no value at zero or below, so
                        // the byte path accepts only positive factors.
                        if (v <= 0) throw new ArgumentException("Value must be positive.");

                        // find scale
                        int scale = -(int)Math.Floor(Math.Log(v * 2 / 255, 2));
                        // scale = -floor(log2(2v/255)) puts v * 2^scale roughly in [128..255], so
                        // the 8-bit constant keeps as many significant bits as a byte can.
                        // Example: v = 2 gives log2(0.0157) = -5.99, floor -6, scale 6, value8 =
                        // 128, and 128 / 2^6 = 2. For v = 1000 the scale is -2 and value8 = 250,
                        // so the native call multiplies by 250 * 4.
                        byte value8 = Convert.ToByte(v * Math.Pow(2, scale));

                        // Computes src * value8 / 2^scale per pixel and saturates to the byte
                        // range, which gives src * v up to the rounding of value8.
                        ippi.MulC_8u_C1RSfs(
                            src.BytePlanes[i],
                            src.Stride, value8,
                            dst.BytePlanes[i],
                            dst.Stride, dst.Size, scale);
                    }
                    else
                    {
                        // The float path has no range check: zero, negative and fractional factors
                        // are all passed straight to the native multiply.
                        ippi.MulC_32f_C1R(
                            src.FloatPlanes[i],
                            src.Stride, v,
                            dst.FloatPlanes[i],
                            dst.Stride, dst.Size);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a constant to every plane, with the same per-plane value selection as MulConstant.
        /// Byte sources accept only [-255..255] and the constant is cut to a whole number by the
        /// byte cast, so 3.7 adds 3. Negative byte constants turn into a subtraction of the
        /// magnitude, because the 8-bit constant is unsigned. Float sources add v unchanged.
        /// </summary>
        public static unsafe void AddConstant(BrivonorImage src, BrivonorImage dst, params float[] value)
        {
            int n = value.Length;
            if (n == 0) throw new ArgumentException("Value array is empty.");

            using (BrivonorImage.Operation op = new BrivonorImage.Operation(ref src, dst, true))
            {
                for (int i = 0; i < dst.NumPlanes; i++)
                {
                    float v = value[(i < n) ? i : 0];

                    if (src.PixelType == PixelType.Byte)
                    {
                        if (v < -255 || v > 255)
                        {
                            throw new ArgumentException("Value must be within [-255..255].");
                        }

                        // v = -20 goes to SubC with 20. Both branches use scale factor 0, so no
                        // rescaling happens and results saturate to [0..255].
                        if (v >= 0)
                        {
                            ippi.AddC_8u_C1RSfs(
                                src.BytePlanes[i],
                                src.Stride, (byte)v,
                                dst.BytePlanes[i],
                                dst.Stride, dst.Size, 0);
                        }
                        else
                        {
                            ippi.SubC_8u_C1RSfs(
                                src.BytePlanes[i],
                                src.Stride, (byte)(-v),
                                dst.BytePlanes[i],
                                dst.Stride, dst.Size, 0);
                        }
                    }
                    else
                    {
                        ippi.AddC_32f_C1R(
                            src.FloatPlanes[i],
                            src.Stride, v,
                            dst.FloatPlanes[i],
                            dst.Stride, dst.Size);
                    }
                }
            }
        }

        /// <summary>
        /// Adds src into dst in place (dst += src), plane by plane. dst must already be a float
        /// image of the same size and plane count as src, because no Operation scope allocates it.
        /// A byte src is added through the mixed 8-bit-to-float routine, so byte frames can be
        /// summed into a float accumulator without a conversion image.
        /// </summary>
        public static unsafe void Add(BrivonorImage src, BrivonorImage dst)
        {
            AssureSameSize(src, dst);
            AssureSameNumPlanes(src, dst);
            if (dst.PixelType != PixelType.Float) throw new InvalidOperationException("Destination PixelType must be float.");

            for (int i = 0; i < dst.NumPlanes; i++)
            {
                // Only the source type is checked. The destination was already required to be
                // float above.
                if (src.PixelType == PixelType.Byte)
                {
                    ippi.Add_8u32f_C1IR(
                        src.BytePlanes[i],
                        src.Stride,
                        dst.FloatPlanes[i],
                        dst.Stride, dst.Size);
                }
                else
                {
                    ippi.Add_32f_C1IR(
                        src.FloatPlanes[i],
                        src.Stride,
                        dst.FloatPlanes[i],
                        dst.Stride, dst.Size);
                }
            }
        }

        /// <summary>
        /// Subtracts src from dst in place (dst -= src). dst must be a float image matching src in
        /// size and plane count. A byte src is first turned into a temporary float image, because
        /// only the float in-place subtract is used here.
        /// </summary>
        public static unsafe void Sub(BrivonorImage src, BrivonorImage dst)
        {
            AssureSameSize(src, dst);
            AssureSameNumPlanes(src, dst);
            if (dst.PixelType != PixelType.Float) throw new InvalidOperationException("Destination PixelType must be float.");
            if (src.PixelType == PixelType.Byte)
            {
                BrivonorImage tmp = new BrivonorImage();
                ConvertToFloat(src, tmp);
                // From here on src is the float copy. The caller's image is not changed.
                src = tmp;
            }

            for (int i = 0; i < dst.NumPlanes; i++)
            {
                ippi.Sub_32f_C1IR(
                    src.FloatPlanes[i],
                    src.Stride,
                    dst.FloatPlanes[i],
                    dst.Stride, dst.Size);
            }
        }

        /// <summary>
        /// Per-pixel |src1 - src2| into dst. Both sources must match in size, plane count and pixel
        /// type, and the byte or float routine is chosen from src1. Both sources go by ref into the
        /// Operation scope, which also prepares dst.
        /// </summary>
        public static unsafe void AbsDiff(BrivonorImage src1, BrivonorImage src2, BrivonorImage dst)
        {
            AssureSameSize(src1, src2);
            AssureSameNumPlanes(src1, src2);
            AssureSamePixelType(src1, src2);

            using (BrivonorImage.Operation op = new BrivonorImage.Operation(ref src1, ref src2, dst, true, true))
            {
                for (int i = 0; i < dst.NumPlanes; i++)
                {
                    if (src1.PixelType == PixelType.Byte)
                    {
                        ippi.AbsDiff_8u_C1R(
                            src1.BytePlanes[i],
                            src1.Stride,
                            src2.BytePlanes[i],
                            src2.Stride,
                            dst.BytePlanes[i],
                            dst.Stride, dst.Size);
                    }
                    else
                    {
                        ippi.AbsDiff_32f_C1R(
                            src1.FloatPlanes[i],
                            src1.Stride,
                            src2.FloatPlanes[i],
                            src2.Stride,
                            dst.FloatPlanes[i],
                            dst.Stride, dst.Size);
                    }
                }
            }
        }

        /// <summary>
        /// Absolute value per pixel. Byte pixels are never negative, so a byte source is just
        /// copied. Float planes go through the native abs routine inside an Operation scope.
        /// </summary>
        public static unsafe void Abs(BrivonorImage src, BrivonorImage dst)
        {
            if (src.PixelType == PixelType.Byte)
            {
                Copy(src, dst);
                return;
            }

            using (BrivonorImage.Operation op = new BrivonorImage.Operation(ref src, dst, true))
            {
                for (int i = 0; i < dst.NumPlanes; i++)
                {
                    ippi.Abs_32f_C1R(
                        src.FloatPlanes[i],
                        src.Stride,
                        dst.FloatPlanes[i],
                        dst.Stride, dst.Size);
                }
            }
        }

        /// <summary>
        /// Returns, for each plane, the largest absolute pixel value. The array has one entry per
        /// plane in plane order. Byte planes only need the maximum, because their minimum is never
        /// below zero.
        /// </summary>
        public static unsafe float[] MaximumAbs(BrivonorImage src)
        {
            float[] max = new float[src.NumPlanes];

            for (int i = 0; i < src.NumPlanes; i++)
            {
                if (src.PixelType == PixelType.Byte)
                {
                    byte amax;

                    ippi.Max_8u_C1R(
                        src.BytePlanes[i],
                        src.Stride, src.Size, &amax);

                    max[i] = amax;
                }
                else
                {
                    float min;
                    float amax;

                    ippi.MinMax_32f_C1R(
                        src.FloatPlanes[i],
                        src.Stride, src.Size, &min, &amax);

                    // Takes whichever of the maximum and the negated minimum is larger. Example:
                    // min -7 and max 5 give 7, and min -2 and max 5 give 5.
                    max[i] = (amax > -min) ? amax : -min;
                }

            }

            return max;
        }

        /// <summary>
        /// Largest absolute pixel value across all planes. The running maximum starts at 0, so the
        /// result is never negative, and an image with no planes returns 0.
        /// </summary>
        public static float MaximumAbsAllPlanes(BrivonorImage src)
        {
            float[] max = MaximumAbs(src);
            float allmax = 0;
            Array.ForEach(max, delegate(float x)
            {
                if (x > allmax) allmax = x;
            });

            return allmax;
        }

        // Image functions.

        public static void Check(IppStatus status)
        {
            // Turns a non-Ok native status into an ArgumentException whose message is the
            // library's status text plus the caller's stack frame. StackTrace(1, true) skips
            // Check's own frame, so frame 0 is the method that made the native call, with file and
            // line when symbols are present.
            if (status != IppStatus.Ok)
            {
                string err = ipp.GetStatusString(status);
                StackTrace trace = new StackTrace(1, true);

                err += "\n" + trace.GetFrame(0).ToString();
                throw new ArgumentException(err);
            }
        }

        /// <summary>
        /// Checks that both images have planes allocated and equal width and height. An image with
        /// no planes fails with "No planes allocated." before any size comparison.
        /// </summary>
        public static void AssureSameSize(BrivonorImage a, BrivonorImage b)
        {
            if (a.NumPlanes == 0 || b.NumPlanes == 0) throw new InvalidOperationException("No planes allocated.");
            if (a.SizeX != b.SizeX || a.SizeY != b.SizeY) throw new InvalidOperationException("Images must have same size.");
        }

        /// <summary>
        /// Checks that both images have planes and the same plane count. It does not compare sizes
        /// or pixel types.
        /// </summary>
        public static void AssureSameNumPlanes(BrivonorImage a, BrivonorImage b)
        {
            if (a.NumPlanes == 0 || b.NumPlanes == 0) throw new InvalidOperationException("No planes allocated.");
            if (a.NumPlanes != b.NumPlanes) throw new InvalidOperationException("Images must have same number of planes.");
        }

        /// <summary>
        /// Checks that both images have planes and the same PixelType, byte or float.
        /// </summary>
        public static void AssureSamePixelType(BrivonorImage a, BrivonorImage b)
        {
            if (a.NumPlanes == 0 || b.NumPlanes == 0) throw new InvalidOperationException("No planes allocated.");
            if (a.PixelType != b.PixelType) throw new InvalidOperationException("Images must have same pixel type.");
        }

        /// <summary>
        /// Requires planes, a roi with positive width and height, and a roi that a.Contains
        /// accepts. A zero-width roi is rejected before the containment test.
        /// </summary>
        public static void AssureRoiValid(BrivonorImage a, IppiRect roi)
        {
            if(a.NumPlanes == 0) throw new InvalidOperationException("No planes allocated.");
            if(roi.width <= 0 || roi.height <= 0)
			{
				throw new ArgumentException("Size must be positive.");
			}
            if(!a.Contains(roi))
			{
				throw new ArgumentException("Borders outside of image.");
			}
        }

        /// <summary>
        /// Fills the whole image by passing the full image rectangle to the roi overload.
        /// </summary>
        public static void Set(BrivonorImage dst, params float[] value)
        {
            Set(dst, new IppiRect(0, 0, dst.SizeX, dst.SizeY), value);
        }

        /// <summary>
        /// Fills the roi of every plane with a constant, using the same per-plane value selection
        /// as MulConstant. dst must already have planes, because no Operation scope is used. Byte
        /// images accept only [0..255], and the cast cuts off fractions, so 12.9 writes 12.
        /// </summary>
        public static unsafe void Set(BrivonorImage dst, IppiRect roi, params float[] value)
        {
            AssureRoiValid(dst, roi);
			int n = value.Length;
            if (n == 0) throw new ArgumentException("Value array is empty.");

            IppiSize roiSize = new IppiSize(roi.width, roi.height);

            for (int i = 0; i < dst.NumPlanes; i++)
            {
                float v = value[(i < n) ? i : 0];

                if(dst.PixelType == PixelType.Byte)
				{
					if(v < 0 || v > 255)
					{
						throw new ArgumentException("Value must be within [0..255].");
					}

                    // The start pointer is the roi's top-left pixel, and the stride of the whole
                    // image is passed so each roi row steps one full image row down.
                    ippi.Set_8u_C1R((byte)v,
                        &dst.BytePixel[i][roi.y][roi.x],
                        dst.Stride,
						roiSize);
				} 
				else
				{
					ippi.Set_32f_C1R(v,
						&dst.FloatPixel[i][roi.y][roi.x],
						dst.Stride,
						roiSize);
				}
			}
		}

		/// <summary>
		/// Copies the whole image. When src and dst are the same object there is nothing to copy
		/// and it returns at once.
		/// </summary>
		public static void Copy(BrivonorImage src, BrivonorImage dst)
		{
            if(src == dst) return;
			Copy(src, dst, new IppiRect(0, 0, src.SizeX, src.SizeY));
		}

		/// <summary>
		/// Copies the roi of src into dst. The Operation scope gets roi.width and roi.height, and
		/// the native copy uses dst.Size starting at the roi's top-left pixel of src.
		/// </summary>
		public static unsafe void Copy(BrivonorImage src, BrivonorImage dst, IppiRect roi)
		{
            // When source and destination are the same image, the roi goes to CutBorders on that
            // image and no native copy is made.
            if (src == dst)
            {
                src.CutBorders(roi);
                return;
            }

            // The roi is checked against src only after the same-image case has been handled, so
            // that case does no check here.
            AssureRoiValid(src, roi);

            using (BrivonorImage.Operation op = new BrivonorImage.Operation(ref src, dst, roi.width, roi.height))
            {
                for (int i = 0; i < dst.NumPlanes; i++)
                {
                    if (src.PixelType == PixelType.Byte)
                    {
                        ippi.Copy_8u_C1R(
                            &src.BytePixel[i][roi.y][roi.x],
                            src.Stride,
                            dst.BytePlanes[i],
                            dst.Stride, dst.Size);
                    }
                    else
                    {
                        ippi.Copy_32f_C1R(
                            &src.FloatPixel[i][roi.y][roi.x],
                            src.Stride,
                            dst.FloatPlanes[i],
                            dst.Stride, dst.Size);
                    }
                }
            }
        }

        /// <summary>
        /// Pastes all of src into dst with its top-left corner at (dstStartX, dstStartY). dst must
        /// already exist with the same plane count and pixel type. The pasted block must lie inside
        /// dst: with a 10x10 src and a 100x100 dst, a start of (95, 0) fails the roi check.
        /// </summary>
        public static unsafe void Copy(BrivonorImage src, BrivonorImage dst, int dstStartX, int dstStartY)
        {
            if (src == dst) throw new InvalidOperationException("Source and destination images must not be the same.");
            AssureSameNumPlanes(src, dst);
            AssureSamePixelType(src, dst);

            // The roi is the pasted block in destination coordinates, so its size is src's size.
            IppiRect roi = new IppiRect(dstStartX, dstStartY, src.SizeX, src.SizeY);
            AssureRoiValid(dst, roi);

            for (int i = 0; i < dst.NumPlanes; i++)
            {
                if (src.PixelType == PixelType.Byte)
                {
                    ippi.Copy_8u_C1R(
                        src.BytePlanes[i],
                        src.Stride,
                        &dst.BytePixel[i][dstStartY][dstStartX],
                        dst.Stride, src.Size);
                }
                else
                {
                    ippi.Copy_32f_C1R(
                        src.FloatPlanes[i],
                        src.Stride,
                        &dst.FloatPixel[i][dstStartY][dstStartX],
                        dst.Stride, src.Size);
                }
            }
        }

        /// <summary>
        /// Flips each plane about mirrorAxis. When src and dst are the same object the in-place
        /// native routine is used, otherwise the copy-and-flip routine writes into dst.
        /// </summary>
        public static unsafe void Mirror(BrivonorImage src, BrivonorImage dst, IppiAxis mirrorAxis)
        {
            using (BrivonorImage.Operation op = new BrivonorImage.Operation(ref src, dst, true))
            {
                for (int i = 0; i < dst.NumPlanes; i++)
                {
                    if (src.PixelType == PixelType.Byte)
                    {
                        if (src == dst)
                        {
                            ippi.Mirror_8u_C1IR(
                                src.BytePlanes[i],
                                src.Stride, src.Size, mirrorAxis);
                        }
                        else
                        {
                            ippi.Mirror_8u_C1R(
                                src.BytePlanes[i],
                                src.Stride,
                                dst.BytePlanes[i],
                                dst.Stride, dst.Size, mirrorAxis);
                        }
                    }
                    else
                    {
                        if (src == dst)
                        {
                            ippi.Mirror_32f_C1IR(
                                src.FloatPlanes[i],
                                src.Stride, src.Size, mirrorAxis);
                        }
                        else
                        {
                            ippi.Mirror_32f_C1R(
                                src.FloatPlanes[i],
                                src.Stride,
                                dst.FloatPlanes[i],
                                dst.Stride, dst.Size, mirrorAxis);
                        }
                    }
                }
            }
        }


		/// <summary>
		/// Converts a float image to byte per plane, rounding to the nearest integer. The native
		/// conversion saturates to [0..255], so -3.2 becomes 0 and 300.7 becomes 255. A byte source
		/// is only copied.
		/// </summary>
		public static unsafe void ConvertToByte(BrivonorImage src, BrivonorImage dst)
		{
			if(src.PixelType == PixelType.Byte)
			{
				Copy(src, dst);
				return;
			}

			// The Operation scope gets PixelType.Byte and the source plane count, so the
			// destination is prepared as a byte image with as many planes as src.
			using(BrivonorImage.Operation op = new BrivonorImage.Operation(ref src, dst, PixelType.Byte, src.NumPlanes))
			{
				for(int i = 0; i < dst.NumPlanes; i++)
				{
					ippi.Convert_32f8u_C1R(
						src.FloatPlanes[i],
						src.Stride,
						dst.BytePlanes[i],
						dst.Stride, dst.Size, IppRoundMode.NEAR);
				}
			}
		}

		/// <summary>
		/// Multiplies each pixel by scale into [0..255], as MulConstant does for a byte source: the
		/// float range [0..255/scale] maps linearly onto [0..255]. Example: scale = 2 maps 100 to 200.
		/// </summary>
		public static unsafe void ConvertToByte(BrivonorImage src, BrivonorImage dst, float scale)
		{
			// Scales within 0.004 of 1 are treated as exactly 1. For example, 1.003 gives a plain
			// conversion with no scaling.
			if(Math.Abs(scale - 1) < 0.004)
			{
				ConvertToByte(src, dst);
				return;
			}

			// A byte source is multiplied in place of a conversion, and MulConstant rejects a zero
			// or negative scale on this path.
			if(src.PixelType == PixelType.Byte)
			{
				MulConstant(src, dst, scale);
				return;
			}

			// The zero check comes only here because the float path below divides by scale.
			if(scale == 0)
			{
				throw new ArgumentException("Scale must not be zero.");
			}

			using(BrivonorImage.Operation op = new BrivonorImage.Operation(ref src, dst, PixelType.Byte, src.NumPlanes))
			{
				for(int i = 0; i < dst.NumPlanes; i++)
				{
					// The native scale maps the float range [0 .. 255/scale] linearly onto
					// [0..255] and clamps values outside it. Example: scale 0.5 gives the range
					// [0..510], so 510 maps to 255 and 255 maps to about 127.
					ippi.Scale_32f8u_C1R(
						src.FloatPlanes[i],
						src.Stride,
						dst.BytePlanes[i],
						dst.Stride, dst.Size, 0, (float)(255 / scale));
				}
			}
		}

		/// <summary>
		/// Converts a byte image to float per plane. Each value keeps its exact number, so 200
		/// becomes 200.0. A float source is only copied.
		/// </summary>
		public static unsafe void ConvertToFloat(BrivonorImage src, BrivonorImage dst)
		{
			if(src.PixelType == PixelType.Float)
			{
				Copy(src, dst);
				return;
			}

			using(BrivonorImage.Operation op = new BrivonorImage.Operation(ref src, dst, PixelType.Float, src.NumPlanes))
			{
				for(int i = 0; i < dst.NumPlanes; i++)
				{
					ippi.Convert_8u32f_C1R(
						src.BytePlanes[i],
						src.Stride,
						dst.FloatPlanes[i],
						dst.Stride, dst.Size);
				}
			}
		}

		/// <summary>
		/// Default form that builds a three-plane image.
		/// </summary>
		public static void ConvertToColor(BrivonorImage src, BrivonorImage dst)
		{
			ConvertToColor(src, dst, 3);
		}

		/// <summary>
		/// Builds an image with the given number of planes by copying src plane 0 into every
		/// destination plane, with the pixel type unchanged. If src already has that many planes,
		/// it is copied unchanged. Otherwise only plane 0 is used, even if src has more planes.
		/// </summary>
		public static unsafe void ConvertToColor(BrivonorImage src, BrivonorImage dst, int planes)
		{
            if (src.NumPlanes == planes)
            {
                Copy(src, dst);
                return;
            }

            using (BrivonorImage.Operation op = new BrivonorImage.Operation(ref src, dst, src.PixelType, planes))
            {
                for (int i = 0; i < dst.NumPlanes; i++)
                {
                    if (src.PixelType == PixelType.Byte)
                    {
                        ippi.Copy_8u_C1R(
                            src.BytePlanes[0],
                            src.Stride,
                            dst.BytePlanes[i],
                            dst.Stride, dst.Size);
					} 
					else
					{
						ippi.Copy_32f_C1R(
							src.FloatPlanes[0],
							src.Stride,
							dst.FloatPlanes[i],
							dst.Stride, dst.Size);
                    }
                }
            }
		}

		/// <summary>
		/// Merges a three-plane image into one plane weighted 1/4, 1/2, 1/4 for planes 0, 1 and 2.
		/// A one-plane source is copied. Any other plane count is rejected. Example for bytes with
		/// planes (100, 200, 40): (40 + 100) / 2 = 70, then (200 + 70) / 2 = 135.
		/// </summary>
		public static unsafe void ConvertToMonochrome(BrivonorImage src, BrivonorImage dst)
		{
			if(src.NumPlanes == 1)
			{
				Copy(src, dst);
				return;
			}

			if(src.NumPlanes != 3)
			{
				throw new InvalidOperationException("Source must have 3 planes.");
			}

			using(BrivonorImage.Operation op = new BrivonorImage.Operation(ref src, dst, src.PixelType, 1))
			{
                if (src.PixelType == PixelType.Byte)
                {
                    // Scale factor 1 halves the sum of planes 2 and 0 as it is written, so the
                    // byte result cannot overflow before the halving.
                    ippi.Add_8u_C1RSfs(
                        src.BytePlanes[2],
                        src.Stride,
                        src.BytePlanes[0],
                        src.Stride,
                        dst.BytePlanes[0],
                        dst.Stride, dst.Size, 1);

                    // In-place add of plane 1 into the running result, again halved by scale
                    // factor 1. This gives p1/2 + (p0 + p2)/4.
                    ippi.Add_8u_C1IRSfs(
                        src.BytePlanes[1],
                        src.Stride,
                        dst.BytePlanes[0],
                        dst.Stride, dst.Size, 1);
                }
                else
                {
                    // (R + B) / 2 is built in dst, so the source planes stay as they are.
                    ippi.Copy_32f_C1R(
                        src.FloatPlanes[0],
                        src.Stride,
                        dst.FloatPlanes[0],
                        dst.Stride, dst.Size);

                    // dst now holds plane 0 + plane 2.
                    ippi.Add_32f_C1IR(
                        src.FloatPlanes[2],
                        src.Stride,
                        dst.FloatPlanes[0],
                        dst.Stride, dst.Size);
                    
                    // Halves the sum in place, so dst holds (p0 + p2) / 2.
                    ippi.MulC_32f_C1R(
                        dst.FloatPlanes[0],
                        dst.Stride, 0.5f,
                        dst.FloatPlanes[0],
                        dst.Stride, dst.Size);

                    // A weight of 0.5 averages plane 1 with the current result, so the float
                    // output matches the byte weights: p1/2 + (p0 + p2)/4.
                    ippi.AddWeighted_32f_C1IR(
                        src.FloatPlanes[1],
                        src.Stride,
                        dst.FloatPlanes[0],
                        dst.Stride, dst.Size, 0.5f);
				}
			}
		}

        /// <summary>
        /// Resamples the block of src that starts at (srcStartX, srcStartY) into a dstSizeX x
        /// dstSizeY destination, with the given interpolation. When the zoom is near 1 and the
        /// block fits, it becomes a plain roi copy. Otherwise each axis zoom is raised as needed so
        /// that the source left after the start point covers the whole destination size.
        /// </summary>
        public static unsafe void Resize(BrivonorImage src, BrivonorImage dst,
            int srcStartX, int srcStartY, int dstSizeX, int dstSizeY,
            float zoom, IppiInterpolationType interpolation)
        {
            int marginX = src.SizeX - srcStartX, marginY = src.SizeY - srcStartY;
            // |zoom - 1| * the larger destination side below 0.1 means zooming would move the far
            // edge by less than a tenth of a pixel. For a 200-pixel output that allows zoom in
            // [0.9995 .. 1.0005].
            if (Math.Abs(zoom - 1) * Math.Max(dstSizeX, dstSizeY) < 0.1
                && marginX >= dstSizeX && marginY >= dstSizeY)
            {
                Copy(src, dst, new IppiRect(srcStartX, srcStartY, dstSizeX, dstSizeY));
                return;
            }

            if (srcStartX < 0 || srcStartX >= src.SizeX || srcStartY < 0 || srcStartY >= src.SizeY)
            {
                throw new ArgumentException("SrcStart outside of image.");
            }

            if (zoom <= 0)
            {
                throw new ArgumentException("Zoom must be positive.");
            }

            // Example: src 100 wide, start 60 leaves margin 40. With dstSizeX 100 and zoom 2,
            // (100.01) / 40 = 2.50025 wins, so 40 source columns stretch over 100 output columns.
            // The 0.01 keeps the scaled margin just above the destination size.
            double zoomX = Math.Max(zoom, (dstSizeX+0.01)/marginX);
            double zoomY = Math.Max(zoom, (dstSizeY+0.01)/marginY);

            IppiRect srcRoi = new IppiRect(srcStartX, srcStartY, src.SizeX, src.SizeY);
            IppiSize dstRoiSize = new IppiSize(dstSizeX, dstSizeY);

            // The destination is prepared at the requested output size, which dst.Size then gives
            // to no native call. The native calls use dstRoiSize.
            using (BrivonorImage.Operation op = new BrivonorImage.Operation(ref src, dst, dstSizeX, dstSizeY))
            {
                for (int i = 0; i < dst.NumPlanes; i++)
                {
                    if (src.PixelType == PixelType.Byte)
                    {
                        ippi.Resize_8u_C1R(
                            src.BytePlanes[i],
                            src.Size, src.Stride,
                            srcRoi,
                            dst.BytePlanes[i],
                            dst.Stride, dstRoiSize,
                            zoomX, zoomY, (int)interpolation);
                    }
                    else
                    {
                        ippi.Resize_32f_C1R(
                            src.FloatPlanes[i],
                            src.Size, src.Stride,
                            srcRoi,
                            dst.FloatPlanes[i],
                            dst.Stride, dstRoiSize,
                            zoomX, zoomY, (int)interpolation);
                    }
                }
            }
        }

        /// <summary>
        /// Whole-image form, passing the full image rectangle to the roi overload.
        /// </summary>
        public static void MeanHorizontal(BrivonorImage src, BrivonorVector[] dst)
		{
            MeanHorizontal(src, dst, new IppiRect(0, 0, src.SizeX, src.SizeY));
		}

		/// <summary>
		/// For each plane, fills dst[plane] with one mean per roi row, so each vector has
		/// roi.height entries, and entry i is the average of the roi.width pixels in row roi.y + i.
		/// dst must have one slot per source plane. Null slots get a new vector, and existing
		/// vectors are re-initialized to the new length. After all planes, SetPlotColorsRGB is
		/// called with the whole array.
		/// </summary>
		public static unsafe void MeanHorizontal(BrivonorImage src, BrivonorVector[] dst, IppiRect roi)
		{
            if (dst.Length != src.NumPlanes)
            {
                throw new ArgumentException("Dst array length must match number of source planes.");
            }

            AssureRoiValid(src, roi);

            IppiSize lineSize = new IppiSize(roi.width, 1);

            for (int plane = 0; plane < src.NumPlanes; plane++)
            {
                if(dst[plane] == null) dst[plane] = new BrivonorVector();
                dst[plane].Init(roi.height);

                if (src.PixelType == PixelType.Byte)
                {
                    for (int i = 0; i < roi.height; i++)
                    {
                        double mean;

                        ippi.Mean_8u_C1R(
                            src.BytePixel[plane][roi.y + i] + roi.x,
                            src.Stride, lineSize, &mean);

                        dst[plane].Data[i] = (float)mean;
                    }
                }
                else
                {
                    for (int i = 0; i < roi.height; i++)
                    {
                        double mean;

                        ippi.Mean_32f_C1R(
                            src.FloatPixel[plane][roi.y + i] + roi.x,
                            src.Stride, lineSize, &mean, IppHintAlgorithm.Default);

                        dst[plane].Data[i] = (float)mean;
                    }
                }
            }

            BrivonorVector.SetPlotColorsRGB(dst);
		}

		/// <summary>
		/// Whole-image form, passing the full image rectangle to the roi overload.
		/// </summary>
		public static void MeanVertical(BrivonorImage src, BrivonorVector[] dst)
		{
            MeanVertical(src, dst, new IppiRect(0, 0, src.SizeX, src.SizeY));
		}

        /// <summary>
        /// Convolves each plane along columns with an odd-length kernel. The source pointer starts
        /// at row anchor, so every output row has the full kernel above and below it. The Operation
        /// scope gets a height change of -2 * anchor: for a 5-tap kernel anchor is 2 and the height
        /// change is -4.
        /// </summary>
        public static unsafe void FilterVertical(BrivonorImage src, BrivonorImage dst, float[] kernel)
		{
			int kernelSize = kernel.Length;

			if((kernelSize & 1) != 1)
			{
				throw new ArgumentException("Filter kernel size must be odd.");
			}

			int anchor = kernelSize / 2;

            using (BrivonorImage.Operation op = new BrivonorImage.Operation(ref src, dst, 0, -2 * anchor))
            {
                // Pins the managed kernel array so its address stays valid for the native calls.
                fixed (float* pKernel = kernel)
                {
                    for (int i = 0; i < dst.NumPlanes; i++)
                    {
                        if (src.PixelType == PixelType.Byte)
                        {
                            ippi.FilterColumn32f_8u_C1R(
                                src.BytePixel[i][anchor],
                                src.Stride,
                                dst.BytePlanes[i],
                                dst.Stride, dst.Size, pKernel, kernelSize, anchor);
                        }
                        else
                        {
                            ippi.FilterColumn_32f_C1R(
                                src.FloatPixel[i][anchor],
                                src.Stride,
                                dst.FloatPlanes[i],
                                dst.Stride, dst.Size, pKernel, kernelSize, anchor);
                        }
                    }
                }
            }
		}

		/// <summary>
		/// Builds a 2*radius+1 kernel with -1 at the first tap, +1 at the last and zeros between,
		/// so each output is the difference of two pixels 2*radius apart in a row. Radius 1 gives
		/// {-1, 0, 1}. The kernel is then passed to FilterHorizontal.
		/// </summary>
		public static void DeriveHorizontal(BrivonorImage src, BrivonorImage dst, int radius)
		{
			if(radius <= 0)
			{
				throw new ArgumentException("Radius must be greater than zero.");
			}

			float[] kernel = new float[2 * radius + 1];

			kernel[0] = -1;
			kernel[2 * radius] = 1;

			FilterHorizontal(src, dst, kernel);
		}

		/// <summary>
		/// Column counterpart of DeriveHorizontal: the same -1 ... +1 kernel run through
		/// FilterVertical. Radius 2 gives {-1, 0, 0, 0, 1}.
		/// </summary>
		public static void DeriveVertical(BrivonorImage src, BrivonorImage dst, int radius)
		{
			if(radius <= 0)
			{
				throw new ArgumentException("Radius must be greater than zero.");
			}

			float[] kernel = new float[2*radius + 1];

			kernel[0] = -1;
			kernel[2*radius] = 1;

			FilterVertical(src, dst, kernel);
		}

		/// <summary>
		/// Median filter with an odd mask and its anchor at the mask center. The source pointer is
		/// moved to (anchorx, anchory), and the Operation scope shrinks width and height by twice
		/// the anchor, so every output pixel has a full mask inside src. Example: a 3x5 mask gives
		/// anchor (1, 2) and a size change of (-2, -4).
		/// </summary>
		public static unsafe void Median(BrivonorImage src, BrivonorImage dst, IppiSize maskSize)
		{
			if((maskSize.width & 1) != 1 || (maskSize.height & 1) != 1)
			{
				throw new ArgumentException("Mask size must be odd in both dimensions.");
			}

            int anchorx = maskSize.width / 2;
            int anchory = maskSize.height / 2;

			IppiPoint anchor = new IppiPoint(anchorx, anchory);

            using (BrivonorImage.Operation op = new BrivonorImage.Operation(ref src, dst, -2*anchorx, -2*anchory))
            {
                for (int i = 0; i < dst.NumPlanes; i++)
                {
                    if (src.PixelType == PixelType.Byte)
                    {
                        ippi.FilterMedian_8u_C1R(
                            &src.BytePixel[i][anchory][anchorx],
                            src.Stride,
                            dst.BytePlanes[i],
                            dst.Stride, dst.Size, maskSize, anchor);
                    }
                    else
                    {
                        ippi.FilterMedian_32f_C1R(
                            &src.FloatPixel[i][anchory][anchorx],
                            src.Stride,
                            dst.FloatPlanes[i],
                            dst.Stride, dst.Size, maskSize, anchor);
                    }
                }
            }
		}

        /// <summary>
        /// Holds the native transform setup for one image size: an FFT spec when both sides are
        /// powers of two, otherwise a DFT spec, plus one work buffer. Init must run before the spec
        /// and buffer pointers are used. The forward and inverse transform methods below call it
        /// with the image size. Dispose or the finalizer releases the native memory.
        /// </summary>
        public class FourierTransformData : IDisposable
        {
            public bool IsFast
            {
                // True only while an FFT spec is allocated. Otherwise the transforms use the DFT
                // spec.
                get { unsafe { return mFftSpec != null; } }
            }

            public unsafe IppiFFTSpec_R_32f* FftSpec
            {
                get { return mFftSpec; }
            }

            public unsafe IppiDFTSpec_R_32f* DftSpec
            {
                get { return mDftSpec; }
            }

            public unsafe byte* Buffer
            {
                get { return mBuffer; }
            }

            /// <summary>
            /// Prepares the spec and buffer for the given size. Repeat calls with the same size
            /// reuse what exists. Each axis gets the smallest order with 2^order &gt;= side.
            /// Example: 256 x 256 gives orders 8 and 8, an exact match, so the FFT path is used.
            /// 300 x 256 gives order 9 in x, and 512 != 300, so a DFT spec of the true size is
            /// built.
            /// </summary>
            public unsafe void Init(IppiSize size)
            {
                if(size.width == 0 || size.height == 0)
					throw new InvalidOperationException("Size must not be zero.");

                // Forward transforms are divided by N, so inverse transforms are not scaled again.
                int divFlag = (int)FftFlag.IPP_FFT_DIV_FWD_BY_N;
                IppHintAlgorithm hint = IppHintAlgorithm.Fast;

                // A different size releases the old spec and buffer, so the early return below is
                // skipped and everything is rebuilt.
                if(mSizeX != size.width || mSizeY != size.height)
                    Free();
				
                // The buffer is allocated last, so a non-null buffer means a spec for the current
                // size is already in place.
                if(mBuffer != null)
					return;

                mSizeX = size.width;
                mSizeY = size.height;

                int orderx = 0;
                while (1 << orderx < mSizeX) ++orderx;

                int ordery = 0;
                while (1 << ordery < mSizeY) ++ordery;

                int bufferBytes;

                if(1 << orderx == mSizeX && 1 << ordery == mSizeY)
                {
                    ippi.FFTInitAlloc_R_32f(ref mFftSpec, orderx, ordery, divFlag, hint);
                    ippi.FFTGetBufSize_R_32f(mFftSpec, out bufferBytes);
                }
                else
                {
                    ippi.DFTInitAlloc_R_32f(ref mDftSpec, size, divFlag, hint);
                    ippi.DFTGetBufSize_R_32f(mDftSpec, out bufferBytes);
                }

                // The buffer size comes from whichever spec was just created and is allocated with
                // the native allocator, which Free releases.
                mBuffer = (byte*)ipp.Malloc(bufferBytes);
            }

            /// <summary>
            /// Releases each native object that exists and sets its pointer to null, so calling
            /// Free again, or calling Init afterwards, works.
            /// </summary>
            private unsafe void Free()
            {
                if (mFftSpec != null) ippi.FFTFree_R_32f(mFftSpec);
                mFftSpec = null;

                if (mDftSpec != null) ippi.DFTFree_R_32f(mDftSpec);
                mDftSpec = null;

                if (mBuffer != null) ipp.Free(mBuffer);
                mBuffer = null;
            }

			/// <summary>
			/// Finalizer path that releases native memory when Dispose was not called.
			/// </summary>
			~FourierTransformData()
            {
                Dispose(false);
            }
            
            public void Dispose()
            {
                Dispose(true);
            }

            /// <summary>
            /// Both paths only release native memory, so disposing and finalizing do the same work.
            /// SuppressFinalize stops a second release once Dispose has run.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                Free();
                
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Normalization flag values passed to the native init. Only IPP_FFT_DIV_FWD_BY_N is
            /// used.
            /// </summary>
            private enum FftFlag
            {
                IPP_FFT_DIV_FWD_BY_N = 1,
                IPP_FFT_DIV_INV_BY_N = 2,
                IPP_FFT_DIV_BY_SQRTN = 4,
                IPP_FFT_NODIV_BY_ANY = 8
            }

            /// <summary>
            /// Size the current spec and buffer were built for. Init compares it with each new
            /// size.
            /// </summary>
            private int mSizeX;
            private int mSizeY;

            private unsafe IppiFFTSpec_R_32f* mFftSpec = null;
            private unsafe IppiDFTSpec_R_32f* mDftSpec = null;

            private unsafe byte* mBuffer = null;
        }

		/// <summary>
		/// Forward real-to-packed transform of each plane, written in RCPack2D float format. A byte
		/// src is first converted into dst and then transformed there in place, so dst ends up
		/// holding the spectrum and src is left unchanged. ftd is initialized for src's size before
		/// anything else, so one FourierTransformData can serve many images of that size.
		/// </summary>
		public static unsafe void FourierTransformFwd(BrivonorImage src, BrivonorImage dst, FourierTransformData ftd)
		{
			ftd.Init(src.Size);
			
			if(src.PixelType == PixelType.Byte)
			{
				ConvertToFloat(src, dst);
				src = dst;
			}

			// In-place route, used both when the caller passes the same image and after the byte
			// conversion above. No Operation scope is opened.
			if(src == dst)
			{
				for(int i = 0; i < dst.NumPlanes; i++)
				{
					if(ftd.IsFast)
					{
						ippi.FFTFwd_RToPack_32f_C1IR(
							src.FloatPlanes[i],
							src.Stride,
							ftd.FftSpec,
							ftd.Buffer);
					}
					else
					{
						ippi.DFTFwd_RToPack_32f_C1IR(
							src.FloatPlanes[i],
							src.Stride,
							ftd.DftSpec,
							ftd.Buffer);
					}
				}
                return;
			}

			// Out-of-place route for a float src and a different dst.
			using(BrivonorImage.Operation op = new BrivonorImage.Operation(ref src, dst, false))
            {
                for (int i = 0; i < dst.NumPlanes; i++)
                {
                    if (ftd.IsFast)
                    {
                        ippi.FFTFwd_RToPack_32f_C1R(
                            src.FloatPlanes[i],
                            src.Stride,
                            dst.FloatPlanes[i],
                            dst.Stride,
                            ftd.FftSpec,
                            ftd.Buffer);
                    }
                    else
                    {
                        ippi.DFTFwd_RToPack_32f_C1R(
                            src.FloatPlanes[i],
                            src.Stride,
                            dst.FloatPlanes[i],
                            dst.Stride,
                            ftd.DftSpec,
                            ftd.Buffer);
                    }
                }
			}
		}

		/// <summary>
		/// Inverse transform from RCPack2D float back to real values, per plane. The forward
		/// transform already divided by N, so a forward then inverse round trip gives back the
		/// original values. Only float input is accepted, and the same in-place and out-of-place
		/// routes as the forward method are used.
		/// </summary>
		public static unsafe void FourierTransformInv(BrivonorImage src, BrivonorImage dst, FourierTransformData ftd)
		{
			if(src.PixelType != PixelType.Float)
			{
				throw new InvalidOperationException("Pixel type must be float RCPack2D format.");
			}

			ftd.Init(src.Size);

			if(src == dst)
			{
				for(int i = 0; i < dst.NumPlanes; i++)
				{
					if(ftd.IsFast)
					{
						ippi.FFTInv_PackToR_32f_C1IR(
							src.FloatPlanes[i],
							src.Stride,
							ftd.FftSpec,
							ftd.Buffer);
					}
					else
					{
						ippi.DFTInv_PackToR_32f_C1IR(
							src.FloatPlanes[i],
							src.Stride,
							ftd.DftSpec,
							ftd.Buffer);
					}
				}
                return;
			}

			using(BrivonorImage.Operation op = new BrivonorImage.Operation(ref src, dst, false))
            {
                for (int i = 0; i < dst.NumPlanes; i++)
                {
                    if (ftd.IsFast)
                    {
                        ippi.FFTInv_PackToR_32f_C1R(
                            src.FloatPlanes[i],
                            src.Stride,
                            dst.FloatPlanes[i],
                            dst.Stride,
                            ftd.FftSpec,
                            ftd.Buffer);
                    }
                    else
                    {
                        ippi.DFTInv_PackToR_32f_C1R(
                            src.FloatPlanes[i],
                            src.Stride,
                            dst.FloatPlanes[i],
                            dst.Stride,
                            ftd.DftSpec,
                            ftd.Buffer);
                    }
                }
			}
		}

        /// <summary>
        /// Sets the first packed element of each plane, which in RCPack2D is the zero-frequency
        /// term, to 0. After the inverse transform this removes the image mean. The image is
        /// changed in place.
        /// </summary>
        public static unsafe void ClearSpectrumDC(BrivonorImage src)
        {
            if (src.PixelType != PixelType.Float)
            {
                throw new InvalidOperationException("Pixel type must be float RCPack2D format.");
            }

            for (int i = 0; i < src.NumPlanes; i++)
            {
                src.FloatPixel[i][0][0] = 0;
            }
        }

        /// <summary>
        /// Complex multiply, element by element, of two packed spectra. Both must be float, the
        /// same size and the same plane count.
        /// </summary>
        public static unsafe void MulSpectrum(BrivonorImage src1, BrivonorImage src2, BrivonorImage dst)
        {
            AssureSameSize(src1, src2);
            AssureSameNumPlanes(src1, src2);

            if (src1.PixelType != PixelType.Float || src2.PixelType != PixelType.Float)
            {
                throw new InvalidOperationException("Pixel type must be float RCPack2D format.");
            }

            using (BrivonorImage.Operation op = new BrivonorImage.Operation(ref src1, ref src2, dst, false, false))
            {
                for (int i = 0; i < dst.NumPlanes; i++)
                {
                    ippi.MulPack_32f_C1R(
                        src1.FloatPlanes[i],
                        src1.Stride,
                        src2.FloatPlanes[i],
                        src2.Stride,
                        dst.FloatPlanes[i],
                        dst.Stride, dst.Size);
				}
			}
		}

        /// <summary>
        /// Multiplies src1 by the complex conjugate of src2 in packed form. This is the spectral
        /// form of cross-correlation. The same checks as MulSpectrum apply.
        /// </summary>
        public static unsafe void MulSpectrumConj(BrivonorImage src1, BrivonorImage src2, BrivonorImage dst)
        {
            AssureSameSize(src1, src2);
            AssureSameNumPlanes(src1, src2);

            if (src1.PixelType != PixelType.Float || src2.PixelType != PixelType.Float)
            {
                throw new InvalidOperationException("Pixel type must be float RCPack2D format.");
            }

            using (BrivonorImage.Operation op = new BrivonorImage.Operation(ref src1, ref src2, dst, false, false))
            {
                for (int i = 0; i < dst.NumPlanes; i++)
                {
                    ippi.MulPackConj_32f_C1R(
                        src1.FloatPlanes[i],
                        src1.Stride,
                        src2.FloatPlanes[i],
                        src2.Stride,
                        dst.FloatPlanes[i],
                        dst.Stride, dst.Size);
                }
            }
        }

        /// <summary>
        /// Magnitude of each packed complex element, written to dst as real float values.
        /// </summary>
        public static unsafe void SpectrumMagnitude(BrivonorImage src, BrivonorImage dst)
        {
            if (src.PixelType != PixelType.Float)
            {
                throw new InvalidOperationException("Pixel type must be float RCPack2D format.");
            }

            using (BrivonorImage.Operation op = new BrivonorImage.Operation(ref src, dst, false))
            {
                for (int i = 0; i < dst.NumPlanes; i++)
                {
                    ippi.MagnitudePack_32f_C1R(
                        src.FloatPlanes[i],
                        src.Stride,
                        dst.FloatPlanes[i],
                        dst.Stride, dst.Size);
				}
			}
		}

        /// <summary>
        /// Swaps the four quadrants of each plane into dst. halfw and halfh are the floor halves,
        /// and remw and remh are 1 for odd sides. Trace for 5x5: src rows and columns 0-1 go to dst
        /// 3-4, and the 3x3 block starting at src (2,2) goes to dst (0,0). So src (0,0) lands at
        /// dst (3,3) and src (2,2) at dst (0,0).
        /// </summary>
        public static unsafe void ShiftSpectrum(BrivonorImage src, BrivonorImage dst)
        {
            if (src.PixelType != PixelType.Float)
            {
                throw new InvalidOperationException("Pixel type must be float RCPack2D format.");
            }

            int halfw = src.SizeX / 2, halfh = src.SizeY / 2;
            int remw = src.SizeX - 2 * halfw, remh = src.SizeY - 2 * halfh;

            using (BrivonorImage.Operation op = new BrivonorImage.Operation(ref src, dst, false))
            {
                for (int i = 0; i < dst.NumPlanes; i++)
                {
                    ippi.Copy_32f_C1R(src.FloatPixel[i][0],
                        src.Stride,
                        &dst.FloatPixel[i][halfh + remh][halfw + remw],
                        dst.Stride, new IppiSize(halfw, halfh));

                    ippi.Copy_32f_C1R(&src.FloatPixel[i][halfh][0],
                        src.Stride,
                        &dst.FloatPixel[i][0][halfw + remw],
                        dst.Stride, new IppiSize(halfw, halfh + remh));

                    ippi.Copy_32f_C1R(&src.FloatPixel[i][0][halfw],
                        src.Stride,
                        &dst.FloatPixel[i][halfh + remh][0],
                        dst.Stride, new IppiSize(halfw + remw, halfh));

                    ippi.Copy_32f_C1R(&src.FloatPixel[i][halfh][halfw],
                        src.Stride,
                        dst.FloatPixel[i][0],
                        dst.Stride, new IppiSize(halfw + remw, halfh + remh));
                }
            }
        }


        /// <summary>
        /// Cyclic cross-correlation by the spectral route: src1's spectrum goes into a temporary
        /// image, src2's spectrum into dst, and the product of the first with the conjugate of the
        /// second replaces the temporary. The DC term is then cleared, which removes the mean, and
        /// the inverse transform writes the real correlation into dst. All calls share ftd, so both
        /// sources must have the size ftd is built for.
        /// </summary>
        public static void CyclicCrossCorrelation(BrivonorImage src1, BrivonorImage src2, BrivonorImage dst, FourierTransformData ftd)
		{
			BrivonorImage spectrum = new BrivonorImage();

			FourierTransformFwd(src1, spectrum, ftd);
			
			if(src1 != src2)
			{
				// dst is used here as scratch for src2's spectrum. The final inverse transform
				// overwrites it.
				FourierTransformFwd(src2, dst, ftd);
				MulSpectrumConj(spectrum, dst, spectrum);
			}
			else
			{
				// For the same image, one transform is enough, and the product with its own
				// conjugate gives the power spectrum |F|^2.
				MulSpectrumConj(spectrum, spectrum, spectrum);
			}

			ClearSpectrumDC(spectrum);

            FourierTransformInv(spectrum, dst, ftd);
        }

        /// <summary>
        /// Cyclic auto-correlation computed entirely in dst: forward transform, power spectrum by
        /// conjugate product, DC cleared to remove the mean, then the in-place inverse transform.
        /// src is not changed unless it is dst itself.
        /// </summary>
        public static void CyclicAutoCorrelation(BrivonorImage src, BrivonorImage dst, FourierTransformData ftd)
        {
            FourierTransformFwd(src, dst, ftd);

            MulSpectrumConj(dst, dst, dst);

            ClearSpectrumDC(dst);

            FourierTransformInv(dst, dst, ftd);
        }
	}
}
