/*
 * Replays a test bill file forever, each time with a new transaction number. It picks the
 * highest-named .tst file next to the executable and reads its D100 header and body lines. It then
 * asks for a delay. In each loop it writes the next-numbered .tst file, deletes the previous one
 * and copies the new one as a .in file into the PU-IN folder. Escape stops the loop.
 */
using System;
using System.IO;
using System.Threading;
using System.Linq;
using System.Reflection;

namespace PuBillTester
{
    class Program
    {
        static void Main(string[] args)
        {
            // Holds the non-header lines, which are written again under each new header; at most
            // 200 are accepted.
            string[] strData = new string[200];

            int iNreadInd = 0;
            int i;
            int iTransId = 0;

            string strTransId = "";
            string strService = "";
            string strLogInfo = "";
            string strD100 = "";
            
            string strFileNameOut = "";
            string strFileName = "";
            string strPath = "";
            
            string FileName = "";
            string strFileNumber = "";

            string LocFile = Assembly.GetExecutingAssembly().Location;
            string LocPath = Path.GetDirectoryName(LocFile);
            // Input .tst files are read and written in the executable's own folder, while PU-IN is
            // created in its parent folder.
            string BasePath = Path.GetDirectoryName(LocPath);
            string InPath = Path.Combine(BasePath, "PU-IN");

            if (!Directory.Exists(InPath))
            {
                Directory.CreateDirectory(InPath);
            }
            //prvo nadji file i procitaj podatke;
            IOrderedEnumerable<string> files = Directory.GetFiles(LocPath, "*.tst").OrderBy(file => file);
            int FileCount = files.Count();
            if (FileCount == 0)
            {
                Console.WriteLine("Nije pronađen ni jedan .tst file");
                Console.Read();
                return;
            }

            // Files are sorted by full path, so with zero-padded counters the last one has the
            // highest number.
            FileName = files.Last();
            if (!File.Exists(FileName))
            {
                return;
            }
            FileStream fileStreamIn = null;
            StreamReader streamReaderIn = null;
            try
            {
                fileStreamIn = new FileStream(FileName, FileMode.Open);

                streamReaderIn = new StreamReader(fileStreamIn);
                string sNewLineIn;
                string sNewData;
                while ((sNewLineIn = streamReaderIn.ReadLine()) != null)
                {
                    // A blank line ends reading, so any lines after it are ignored.
                    if (string.IsNullOrEmpty(sNewLineIn))
                    {
                        break;
                    }

                    sNewData = sNewLineIn.Substring(0, 4);
                    if (sNewData == "D100")
                    {
                        // The header holds three fixed 20-character columns starting at offsets 4,
                        // 24 and 44, each trimmed; the transaction id must parse as an integer.
                        strTransId = sNewLineIn.Substring(4, 20).Trim();
                        strService = sNewLineIn.Substring(24, 20).Trim();
                        strLogInfo = sNewLineIn.Substring(44, 20).Trim();
                        iTransId = Convert.ToInt32(strTransId);
                    }
                    else
                    {
                        if (iNreadInd >= 200)
                        {
                            Console.WriteLine("Maximalan brohj redova u fileu je 200.");
                            Console.Read();
                            return;
                        }
                        strData[iNreadInd] = sNewLineIn;
                        iNreadInd++;
                    }
                }
            }
            finally
            {
                if (streamReaderIn != null) streamReaderIn.Close();
                if (fileStreamIn != null) fileStreamIn.Close();
            }

            //na kraju enumerrate redni broj fileName

            strFileNumber = FileName.Substring(FileName.Length - 11, 7);
            // The seven characters just before ".tst" are the file counter, e.g. "bill0000042.tst"
            // gives "0000042", which is 42.
            int iTransFileId = Convert.ToInt32(strFileNumber);
            strPath = Path.GetFileName(FileName);
            i = strPath.LastIndexOf(".");
            // i is the index of the dot in the bare file name; "bill0000042" has it at 11, which
            // passes.
            if (i > 8)
            {
                FileName = strPath.Substring(0, i);
            }
            else
            {
                Console.WriteLine("Filename mora imati minimalnu dužinu 8 znakova .tst file");
                Console.Read();
                return;
            }
            // Dropping the seven-digit counter leaves the prefix, e.g. "bill".
            strPath = FileName.Substring(0, FileName.Length-7);
            int iDelay=1;
            Console.WriteLine("Upišite vrijeme ponavljanja računa u sekundama.");
            // On bad input TryParse sets iDelay to 0, which the range check below turns into the
            // default.
            int.TryParse(Console.ReadLine(), out iDelay);

            if (iDelay < 1 || iDelay > 3600)
            {
                iDelay = 10; //default value;           
            }
            // Entering 5, for example, gives 5000 ms between files.
            int iDelayInMiliSec = (iDelay * 1000);


            while (true)
            {
                strFileNumber = string.Format("{0,7}", iTransFileId.ToString("D7"));
                // PathName is the current file, taken before the counters advance, so it can be
                // deleted once its successor exists.
                string PathName = Path.Combine(LocPath, strPath + strFileNumber + ".tst");
                iTransId++;
                iTransFileId++;
                // Each field is right-aligned to width 20 to match the columns read above, e.g. id
                // 43 becomes 18 spaces then "43".
                strD100 = string.Format("D100{0,20}{1,20}{2,20}", iTransId, strService, strLogInfo);
                strFileNumber = string.Format("{0,7}", iTransFileId.ToString("D7"));
                strFileNameOut = Path.Combine(InPath, strPath + strFileNumber + ".in");
                strFileName = Path.Combine(LocPath, strPath + strFileNumber + ".tst");
                // AppendText creates the file, or appends to it if a file with that name is
                // already there.
                using (StreamWriter w = File.AppendText(strFileName))
                {
                    w.WriteLine("{0}", strD100);
                    Console.WriteLine("{0}", strD100);
                    for (i = 0; i < iNreadInd; i++)
                    {       
                        w.WriteLine("{0}", strData[i]);
                        Console.WriteLine("{0}", strData[i]);
                    }

                    w.Flush();
                    w.Close(); //metoda close flushira podatke.
               }

                // The old file is removed only after the new one exists, so one .tst per prefix
                // remains for the next run to pick up.
                if (File.Exists(strFileName))
                {
                    File.Delete(PathName);
                }


                DateTime CurYear = DateTime.Now;
                // The copy into PU-IN, overwriting any file of that name, happens only while the
                // clock's year is below 2013; otherwise only a message is printed and the loop
                // goes on.
                if (CurYear.Year < 2013)
                {
                    File.Copy(strFileName, strFileNameOut, true);
                    Console.WriteLine("Copy file from {0} to  {1}", strFileName, strFileNameOut);
                }
                else
                {
                    Console.WriteLine("Error datum mora biti manji od 01.01.2013 ???");
                }

                Thread.Sleep(iDelayInMiliSec);

                // Escape is checked only after the sleep, so stopping can take up to one full
                // delay.
                if (Console.KeyAvailable)
                {
                    if (Console.ReadKey(true).Key == ConsoleKey.Escape)
                        break;
                }

            }
            Console.WriteLine("Test finished.. ");
            Thread.Sleep(2000);
            

        }

    }
}
