/*
 * Turns a TextureBrush into a tiling pattern stream: the brush's transform becomes the pattern
 * matrix, the brush image is referenced as an XObject in the pattern's own resources, and the
 * stream paints that image once per tile. The tile step is the image size, shrunk when dpi is
 * above 96. Equals lets a pattern match the brush it was made from, which
 * ResourceManager.GetPatternObject relies on to reuse patterns.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Text;

namespace JalvoRia.PDF.Objects
{
    public class PatternObject : StreamObject
    {
        #region フィールド
        private TextureBrush _brush;
        private string _name;
        #endregion

        #region プロパティー

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
        #endregion
        #region コンストラクタ

        
        internal PatternObject()
        {
        }
        
        internal PatternObject(TextureBrush brush,ImageObject brushImage,short dpi) : this()
        {
          
            _brush = brush;
            // The six elements of the brush's transform Matrix are copied in order as the pattern
            // Matrix.
            PDFObject.ArrayObject matrixObject=new PDFObject.ArrayObject(
                new object[]{
                                brush.Transform.Elements[0],
                                brush.Transform.Elements[1],
                                brush.Transform.Elements[2],
                                brush.Transform.Elements[3],
                                brush.Transform.Elements[4],
                                brush.Transform.Elements[5]});
            PDFObject.DictionaryObject resource = new PDFObject.DictionaryObject();
            PDFObject.DictionaryObject xObject=new PDFObject.DictionaryObject();
            // The bounding box is the full image size, while XStep and YStep may come out smaller,
            // so neighbouring tiles can overlap.
            PDFObject.ArrayObject BBox=new PDFObject.ArrayObject(
                new object[]{
                                0,0,brushImage.Width,brushImage.Height
                            });
            Dictionary["Type"] = "/Pattern";
            Dictionary["PatternType"] = 1;
            Dictionary["PaintType"] = 1;
            Dictionary["TilingType"] = 2;
            Dictionary["Matrix"] = matrixObject;
            xObject[brushImage.Name] = new PDFObject.ReferenceObject(brushImage);
            resource["ProcSet"] = new PDFObject.ArrayObject("/PDF", "/Text", "/ImageC", "/ImageB", "/ImageI");
            resource["XObject"] = xObject;
            Dictionary["Resources"] = resource;
            double imgWidth=brushImage.Width;
            double imgHeight=brushImage.Height;
            // Example at 300 dpi with a 100 by 50 image: 300/96 rounds to 3, so 1 is subtracted
            // giving 99 by 49, then the 0.96 scale gives 95.04 by 47.04; the clamps keep each step
            // at least 1 and never above the image size.
            if (dpi > 96)
            {
                //黒枠削除（画像の1ピクセル削除で黒枠が残る場合があるため。）
                imgWidth -= Math.Round(dpi / 96d) - 2d;
                imgHeight -= Math.Round(dpi / 96d) - 2d;
                if (imgWidth < 1d)
                {
                    imgWidth = 1d;
                }
                if (imgHeight < 1d)
                {
                    imgHeight = 1d;
                }
                //印刷の場合余白があるため縮小
                imgWidth *= 0.96;
                imgHeight *= 0.96;
                if (imgWidth > brushImage.Width)
                {
                    imgWidth = brushImage.Width;
                }
                if (imgHeight > brushImage.Height)
                {
                    imgHeight = brushImage.Height;
                }
            }
            Dictionary["XStep"] = imgWidth;
            Dictionary["YStep"] = imgHeight;
            Dictionary["BBox"] = BBox;
            // The content scales the unit image up to the step size, paints it with Do and
            // restores the graphics state; the invariant culture keeps the decimal separator a
            // period.
            string ops = string.Format(CultureInfo.InvariantCulture, "q {0} {1} {2} {3} {4} {5} cm /{6} Do Q", new object[] { imgWidth, 0, 0, imgHeight, 0, 0, brushImage.Name });
            byte[] opsBytes = System.Text.Encoding.ASCII.GetBytes(ops);
            this.m_MemoryStream.Write(opsBytes, 0, opsBytes.Length);  
        }

        #endregion
             
        #region イベント ハンドラ

        public override bool Equals(object obj)
        {
            if (obj is TextureBrush)
            {
                // Matching against a TextureBrush defers to the stored brush's own Equals.
                return _brush.Equals(obj);
            }
            return base.Equals(obj);
        }


        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion
    }
}
