/*
 * Runs Watki.dll through dotnet as a child process with the given arguments and reads its whole
 * standard output. It passes only if the final pi it prints is within 0.001 of Math.PI and the
 * per-thread hit line appears the expected number of times.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Watki.Testy
{
    public class ProgramTests
    {
        static void SprawdźUruchomienie(string argumenty, int liczbaWątków)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", "Watki.dll " + argumenty);
            // Watki.dll is a relative path, so it is looked up in the test output folder.
            info.WorkingDirectory = AppContext.BaseDirectory;
            info.RedirectStandardOutput = true;
            info.StandardOutputEncoding = Encoding.UTF8;
            string wyjście;
            using (Process proces = Process.Start(info))
            {
                // Reading all output before WaitForExit keeps a full output pipe from blocking the
                // child.
                wyjście = proces.StandardOutput.ReadToEnd();
                proces.WaitForExit();
            }

            Match ostateczne = Regex.Match(wyjście, @"Ostateczne pi (\S+), błąd");
            Assert.True(ostateczne.Success, wyjście);
            // The current culture must match the printed decimal separator, or parsing fails.
            double pi = double.Parse(ostateczne.Groups[1].Value, CultureInfo.CurrentCulture);
            Assert.InRange(pi, Math.PI - 0.001, Math.PI + 0.001);
            Assert.Equal(liczbaWątków, Regex.Matches(wyjście, "Liczba trafień w wątku o indeksie").Count);
        }

        [Fact]
        public void StartBezArgumentuLiczyPiWPuliWątków()
        {
            SprawdźUruchomienie("", 5 * Environment.ProcessorCount);
        }

        [Fact]
        public void StartZArgumentemWatkiLiczyPiWOsobnychWątkach()
        {
            SprawdźUruchomienie("watki", Environment.ProcessorCount);
        }
    }
}
