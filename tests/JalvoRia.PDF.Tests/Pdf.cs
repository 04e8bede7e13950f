using System;
using System.Diagnostics;
using System.IO;
using JalvoRia.PDF;

namespace JalvoRia.PDF.Tests
{
    /// <summary>
    /// Writes a document to a temporary file and reads it back with poppler-utils and qpdf.
    /// </summary>
    internal static class Pdf
    {
        public static string Write(Document doc)
        {
            // A fresh GUID in the name keeps tests running at the same time from writing to the
            // same file.
            string path = Path.Combine(Path.GetTempPath(), "jalvoria-" + Guid.NewGuid().ToString("N") + ".pdf");
            using (FileStream fs = File.Create(path))
            {
                Writer.Write(doc, fs);
            }
            return path;
        }

        /// <summary>Runs a tool and gives its standard output; throws with its error output when it fails.</summary>
        public static string Run(string tool, params string[] args)
        {
            string output, error;
            int code = Run(tool, args, out output, out error);
            if (code != 0)
            {
                throw new InvalidOperationException(tool + " " + string.Join(" ", args) + " exited " + code + ": " + error + output);
            }
            return output;
        }

        public static int Run(string tool, string[] args, out string output, out string error)
        {
            // Each argument is wrapped in double quotes so that a temporary path containing spaces
            // stays one argument.
            ProcessStartInfo psi = new ProcessStartInfo(tool, string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = System.Text.Encoding.UTF8,
            };
            using (Process p = Process.Start(psi))
            {
                // Standard error is read in the background while standard output is read here, so
                // a child that fills either pipe cannot stall waiting on the other.
                var err = p.StandardError.ReadToEndAsync();
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                error = err.Result;
                return p.ExitCode;
            }
        }

        /// <summary>The text of the file as pdftotext gives it.</summary>
        public static string Text(string path)
        {
            // The output name "-" makes pdftotext write to standard output, which Run returns.
            return Run("pdftotext", "-enc", "UTF-8", path, "-");
        }
    }
}
