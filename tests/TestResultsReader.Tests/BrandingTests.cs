/*
 * Checks end to end that a branding file changes the file extension the program registers. The
 * test copies the built program and its files into a work folder and writes an encrypted branding
 * file there. It then runs the copy under mono with /register and /unregister and inspects the
 * registry's class root after each run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace TestResultsReader.Tests
{
    public class BrandingTests
    {
        /// <summary>
        /// Waits for the program to finish and fails the test unless it exits with code 0. The exe
        /// path is quoted so that folders with spaces still work.
        /// </summary>
        private static void RunProgram(string exe, string args)
        {
            using (Process process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + args) { UseShellExecute = false }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void BrandingFileSetsTheResultsExtension()
        {
            // The program reads its branding once, from beside itself: run a copy with a branding file.
            string folder = Path.Combine(Ui.Work, "branded");
            Directory.CreateDirectory(Path.Combine(folder, "CttData"));
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                // Overwriting is on, so a rerun over an existing branded folder succeeds.
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
            }
            // The XML is encrypted with Rijndael in its default CBC mode with PKCS7 padding and
            // written to CttData/ctt.exe.brand inside the copy.
            using (RijndaelManaged rijndael = new RijndaelManaged())
            using (FileStream brand = File.Create(Path.Combine(folder, "CttData", "ctt.exe.brand")))
            using (CryptoStream crypto = new CryptoStream(brand,
                rijndael.CreateEncryptor(Encoding.UTF8.GetBytes("BRANDINGKEY_HERE"), Encoding.UTF8.GetBytes("BRANDING_IV_HERE")), CryptoStreamMode.Write))
            {
                byte[] xml = Encoding.UTF8.GetBytes("<branding><appTitle>Acme Reader</appTitle><extProperty name=\"ResultsExt\">acr</extProperty></branding>");
                crypto.Write(xml, 0, xml.Length);
            }
            string exe = Path.Combine(folder, "TestResultsReader.exe");

            RunProgram(exe, "/register");
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(".acr"))
            {
                // The extension's default value names the TestResultsFile class, which shows that
                // registration used the branded extension acr.
                Assert.Equal("TestResultsFile", key.GetValue(null));
            }
            RunProgram(exe, "/unregister");
            // After /unregister, the .acr key must be gone entirely.
            Assert.Null(Registry.ClassesRoot.OpenSubKey(".acr"));
        }
    }
}
