/*
 * Builds a document with a title and author, puts text, a red line and a filled rectangle on a
 * first page and a bitmap painted with System.Drawing on a second page, then writes it to the file
 * named by the single argument.
 */
using System;
using System.Drawing;
using System.IO;
using JalvoRia.PDF;
using JalvoRia.PDF.Objects;

namespace Sample
{
    /// <summary>
    /// Writes a two-page PDF to the file named on the command line.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Any argument count other than exactly one prints usage and exits with 1 before any
            // file is created.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Sample.exe output.pdf");
                return 1;
            }

            using (Document doc = new Document())
            using (Bitmap picture = new Bitmap(40, 40))
            {
                doc.Info.Title = "JalvoRia.PDF sample";
                doc.Info.Author = "JalvoRia";

                using (System.Drawing.Graphics pg = System.Drawing.Graphics.FromImage(picture))
                {
                    pg.Clear(Color.Gold);
                    pg.FillEllipse(Brushes.DarkGreen, 5, 5, 30, 30);
                }

                PageObject first = doc.Pages.CreatePage();
                JalvoRia.PDF.Drawing.Graphics g = first.GetGraphics();
                g.DrawString("Hello from JalvoRia.PDF", new Font("DejaVu Sans", 14), Brushes.Black, 50, 50);
                g.DrawString("こんにちは、世界", new Font("IPAGothic", 14), Brushes.Black, 50, 80);
                g.DrawLine(new Pen(Color.Red, 2), 50, 120, 300, 120);
                g.FillRectangle(Brushes.SteelBlue, 50, 140, 120, 60);

                PageObject second = doc.Pages.CreatePage();
                second.GetGraphics().DrawImage(picture, 50, 50, 120, 120);

                // Writing happens inside both using blocks, so the document and the bitmap drawn
                // onto its second page are not yet disposed while Writer serializes them.
                using (FileStream fs = File.Create(args[0]))
                {
                    Writer.Write(doc, fs);
                }
            }
            return 0;
        }
    }
}
