/*
 * Checks image and vector routines against small arrays whose expected results are worked out by
 * hand. The helpers build single-plane images from a [y, x] array and read any plane back as
 * floats, and they do the same for vectors. Each routine fills a destination created empty, and a
 * destination is reused across calls of different sizes and pixel types. The asserts record each
 * routine's saturation, rounding, operand order, border handling and scaling.
 */
using System;
using BRIVONOR.ImageProcessing;
using BRIVONOR.ImageProcessing.Ipp;
using Xunit;

namespace BRIVONOR.Tests
{
    public unsafe class ImageProcessingTests
    {
        /// <summary>
        /// The first array dimension is the height. Byte images take each value cast to byte, and
        /// every other pixel type is written to the float planes.
        /// </summary>
        static BrivonorImage Image(PixelType type, float[,] values)
        {
            int h = values.GetLength(0), w = values.GetLength(1);
            BrivonorImage img = new BrivonorImage(w, h, type, 1);
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    if (type == PixelType.Byte) img.BytePixel[0][y][x] = (byte)values[y, x];
                    else img.FloatPixel[0][y][x] = values[y, x];
            return img;
        }

        /// <summary>
        /// Byte pixels are widened to float so the result can be compared with a float array.
        /// </summary>
        static float[,] Values(BrivonorImage img, int plane = 0)
        {
            float[,] values = new float[img.SizeY, img.SizeX];
            for (int y = 0; y < img.SizeY; y++)
                for (int x = 0; x < img.SizeX; x++)
                    values[y, x] = img.PixelType == PixelType.Byte ? img.BytePixel[plane][y][x] : img.FloatPixel[plane][y][x];
            return values;
        }

        static BrivonorVector Vector(params float[] values)
        {
            BrivonorVector v = new BrivonorVector();
            v.LoadFromArray(values);
            return v;
        }

        static float[] Values(BrivonorVector v)
        {
            float[] values = new float[v.Length];
            for (int i = 0; i < v.Length; i++) values[i] = v.Data[i];
            return values;
        }

        [Fact]
        public void ArithmeticSaturatesAndKeepsOperandOrder()
        {
            BrivonorImage dst = new BrivonorImage();
            // 100 x 1.5 = 150, while 200 x 1.5 = 300 saturates to 255.
            Img.MulConstant(Image(PixelType.Byte, new float[,] { { 100, 200 } }), dst, 1.5f);
            Assert.Equal(new float[,] { { 150, 255 } }, Values(dst));
            // 20 - 30 = -10 clamps to 0, and 100 - 30 = 70.
            Img.AddConstant(Image(PixelType.Byte, new float[,] { { 20, 100 } }), dst, -30);
            Assert.Equal(new float[,] { { 0, 70 } }, Values(dst));

            BrivonorImage acc = Image(PixelType.Float, new float[,] { { 5, 5 } });
            // Sub works in place as acc - src: 5 - 2 = 3 and 5 - 7 = -2.
            Img.Sub(Image(PixelType.Float, new float[,] { { 2, 7 } }), acc);
            Assert.Equal(new float[,] { { 3, -2 } }, Values(acc));
            // A byte source adds into the float accumulator: 3 + 1 = 4 and -2 + 2 = 0.
            Img.Add(Image(PixelType.Byte, new float[,] { { 1, 2 } }), acc);
            Assert.Equal(new float[,] { { 4, 0 } }, Values(acc));

            BrivonorVector q = new BrivonorVector();
            // The second vector is divided by the first: 8 / 2 = 4 and 2 / 4 = 0.5.
            Vec.Div(Vector(2, 4), Vector(8, 2), q);
            Assert.Equal(new[] { 4f, 0.5f }, Values(q));
        }

        [Fact]
        public void ConversionsRoundScaleAndLeaveTheSourceAlone()
        {
            BrivonorImage dst = new BrivonorImage();
            // Halves round to the even neighbour (1.5 and 2.5 both give 2), negatives clamp to 0,
            // and 300 clamps to 255.
            Img.ConvertToByte(Image(PixelType.Float, new float[,] { { 1.5f, 2.5f, -3, 300 } }), dst);
            Assert.Equal(new float[,] { { 2, 2, 0, 255 } }, Values(dst));
            // The factor is applied before clamping: 600 x 0.5 = 300 gives 255, and 300 x 0.5 =
            // 150.
            Img.ConvertToByte(Image(PixelType.Float, new float[,] { { 0, 100, 300, 600 } }), dst, 0.5f);
            Assert.Equal(new float[,] { { 0, 50, 150, 255 } }, Values(dst));

            BrivonorImage color = new BrivonorImage(1, 1, PixelType.Float, 3);
            color.FloatPixel[BrivonorImage.Blue][0][0] = 2;
            color.FloatPixel[BrivonorImage.Green][0][0] = 4;
            color.FloatPixel[BrivonorImage.Red][0][0] = 10;
            Img.ConvertToMonochrome(color, dst);
            Assert.Equal(5f, dst.FloatPixel[0][0][0]);
            // The source's blue plane still holds 2, so the conversion writes only to dst.
            Assert.Equal(2f, color.FloatPixel[BrivonorImage.Blue][0][0]);
        }

        [Fact]
        public void MirrorAndResizeMoveThePixels()
        {
            BrivonorImage dst = new BrivonorImage();
            // The vertical axis reverses each row from left to right.
            Img.Mirror(Image(PixelType.Byte, new float[,] { { 1, 2, 3 }, { 4, 5, 6 } }), dst, IppiAxis.Vertical);
            Assert.Equal(new float[,] { { 3, 2, 1 }, { 6, 5, 4 } }, Values(dst));
            // The horizontal axis swaps the rows. This float result goes into the same dst that
            // held the byte result.
            Img.Mirror(Image(PixelType.Float, new float[,] { { 1, 2, 3 }, { 4, 5, 6 } }), dst, IppiAxis.Horizontal);
            Assert.Equal(new float[,] { { 4, 5, 6 }, { 1, 2, 3 } }, Values(dst));

            // With nearest-neighbour sampling, each source pixel becomes a 2 x 2 block of the 4 x
            // 4 result.
            Img.Resize(Image(PixelType.Byte, new float[,] { { 1, 2 }, { 3, 4 } }), dst, 0, 0, 4, 4, 2, IppiInterpolationType.NearestNeighbor);
            Assert.Equal(new float[,] { { 1, 1, 2, 2 }, { 1, 1, 2, 2 }, { 3, 3, 4, 4 }, { 3, 3, 4, 4 } }, Values(dst));
        }

        [Fact]
        public void FiltersAndDerivativesUseTheWholeKernel()
        {
            BrivonorImage dst = new BrivonorImage();
            // With distance 1 each output is x[i+2] - x[i], with no halving: 4 - 1 = 3 and 8 - 2 =
            // 6. One sample is dropped at each border, so 4 inputs give 2 outputs.
            Img.DeriveHorizontal(Image(PixelType.Float, new float[,] { { 1, 2, 4, 8 } }), dst, 1);
            Assert.Equal(new float[,] { { 3, 6 } }, Values(dst));
            // The same difference taken down the column.
            Img.DeriveVertical(Image(PixelType.Float, new float[,] { { 1 }, { 2 }, { 4 }, { 8 } }), dst, 1);
            Assert.Equal(new float[,] { { 3 }, { 6 } }, Values(dst));
            // Only one row has the full 3-tap kernel: 0.5 x (100 + 200 + 250) = 275, which
            // saturates to 255.
            Img.FilterVertical(Image(PixelType.Byte, new float[,] { { 100 }, { 200 }, { 250 } }), dst, new[] { 0.5f, 0.5f, 0.5f });
            Assert.Equal(new float[,] { { 255 } }, Values(dst));

            BrivonorVector v = new BrivonorVector();
            Vec.Derive(Vector(1, 2, 4, 8), v, 1);
            Assert.Equal(new[] { 3f, 6f }, Values(v));

            // The 3 x 3 window fits once. Sorted, the values are 1 2 3 4 6 7 8 9 200, so the
            // median is 6 and the outlier 200 has no effect.
            Img.Median(Image(PixelType.Byte, new float[,] { { 9, 1, 7 }, { 3, 200, 4 }, { 8, 2, 6 } }), dst, new IppiSize(3, 3));
            Assert.Equal(new float[,] { { 6 } }, Values(dst));
        }

        [Fact]
        public void MeansRunAlongRowsAndColumns()
        {
            BrivonorImage img = Image(PixelType.Byte, new float[,] { { 1, 2, 3 }, { 5, 6, 10 } });
            // One result vector per image plane, and this image has one plane.
            BrivonorVector[] rows = new BrivonorVector[1], columns = new BrivonorVector[1];
            Img.MeanHorizontal(img, rows);
            Img.MeanVertical(img, columns);
            // Row means are (1+2+3)/3 = 2 and (5+6+10)/3 = 7. Column means are 3, 4 and (3+10)/2 =
            // 6.5.
            Assert.Equal(new[] { 2f, 7f }, Values(rows[0]));
            Assert.Equal(new[] { 3f, 4f, 6.5f }, Values(columns[0]));
        }

        [Fact]
        public void FourierTransformPacksAndCorrelates()
        {
            Img.FourierTransformData ftd = new Img.FourierTransformData();
            BrivonorImage spectrum = new BrivonorImage();
            // The forward transform divides by the pixel count: the DC term is 10/4 = 2.5, the x
            // frequency is (1-2+3-4)/4 = -0.5, the y frequency is (1+2-3-4)/4 = -1, and the
            // diagonal term is (1-2-3+4)/4 = 0.
            Img.FourierTransformFwd(Image(PixelType.Float, new float[,] { { 1, 2 }, { 3, 4 } }), spectrum, ftd);
            Assert.Equal(new float[,] { { 2.5f, -0.5f }, { -1, 0 } }, Values(spectrum));
            BrivonorImage back = new BrivonorImage();
            // The inverse uses the same transform data as the forward call and brings back the
            // pixels exactly.
            Img.FourierTransformInv(spectrum, back, ftd);
            Assert.Equal(new float[,] { { 1, 2 }, { 3, 4 } }, Values(back));

            // A size that is no power of two goes through the DFT.
            Img.FourierTransformData dft = new Img.FourierTransformData();
            // The DFT scales the same way: the DC term is 45/9 = 5.
            Img.FourierTransformFwd(Image(PixelType.Float, new float[,] { { 1, 2, 3 }, { 4, 5, 6 }, { 7, 8, 9 } }), spectrum, dft);
            Assert.Equal(5f, spectrum.FloatPixel[0][0][0], 4);
            Img.FourierTransformInv(spectrum, back, dft);
            Assert.Equal(9f, back.FloatPixel[0][2][2], 4);

            float[,] a = new float[4, 4], b = new float[4, 4];
            a[0, 1] = 1;
            b[0, 0] = 1;
            BrivonorImage correlation = new BrivonorImage();
            Img.CyclicCrossCorrelation(Image(PixelType.Float, a), Image(PixelType.Float, b), correlation, ftd);
            // Each value is the mean of products minus the product of means. At offset (0, 1) the
            // one overlapping pair gives 1/16, and the means give 1/16 x 1/16 = 1/256. At (1, 0)
            // nothing overlaps, which leaves -1/256.
            Assert.Equal(1f / 16 - 1f / 256, correlation.FloatPixel[0][0][1], 6);
            Assert.Equal(-1f / 256, correlation.FloatPixel[0][1][0], 6);
        }

        [Fact]
        public void VectorCorrelationAndRegression()
        {
            BrivonorVector dst = new BrivonorVector();
            // Lags -1 to 1 are returned: 5 = 1·1 + 2·2, 8 = 1·0 + 2·1 + 3·2 at lag 0, and 3 = 2·0
            // + 3·1.
            Vec.CrossCorrelate(Vector(1, 2, 3), Vector(0, 1, 2), dst, 1, CorrNorm.None);
            Assert.Equal(new[] { 5f, 8f, 3f }, Values(dst));
            // Each sum is divided by its number of overlapping pairs: 5/2, 8/3 and 3/2.
            Vec.CrossCorrelate(Vector(1, 2, 3), Vector(0, 1, 2), dst, 1, CorrNorm.OverlapLength);
            Assert.Equal(new[] { 2.5f, 8f / 3, 1.5f }, Values(dst));

            // A local quadratic fit leaves samples of a parabola unchanged, so all seven smoothed
            // values stay i², the ends included.
            Vec.FilterQuadraticRegression(Vector(0, 1, 4, 9, 16, 25, 36), dst, Vec.CalcQuadraticRegressionCoefficients(2));
            float[] smoothed = Values(dst);
            for (int i = 0; i < 7; i++)
                Assert.Equal(i * i, smoothed[i], 4);

            float min, max;
            int minIndex, maxIndex;
            // The maximum 7 occurs twice, and the first index, 2, is reported.
            Vec.MinMaxIndex(Vector(3, -1, 7, 7), out min, out minIndex, out max, out maxIndex);
            Assert.Equal(new object[] { -1f, 1, 7f, 2 }, new object[] { min, minIndex, max, maxIndex });
            // The Less operation replaces values below 0 with 0 and leaves 0.5 and 3 as they are.
            Vec.Threshold(Vector(-2, 0.5f, 3), dst, 0, IppCmpOp.Less);
            Assert.Equal(new[] { 0f, 0.5f, 3f }, Values(dst));
        }
    }
}
