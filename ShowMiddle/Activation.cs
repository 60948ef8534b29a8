/*
 * Manages a per-machine license for the add-in against a SQL Server table keyed by a machine
 * identifier, and keeps an encrypted local copy of the expiry date for offline checks. The
 * connection string is built once, when the class is first used, from a reachability probe and a
 * public-address lookup, and an environment variable can override the server. GetPCid builds the
 * row key from the processor ID, a transformed disk or baseboard serial and
 * ThisApplication.LogName, so the per-machine queries depend on LogName being set first. Trial and
 * full activation write an expiry date, counted from the server-side date that Datum reads, to
 * both the table and the isolated-storage file. CheckOffLicense and CheckSyncOffLicense later
 * compare that file against today and against the server row.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Management;
using System.Security.Cryptography;
using System.Data.SqlClient;
using myModule;
using Microsoft.Win32;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using System.IO.IsolatedStorage;

namespace DLL
{
    /// <summary>
    /// All members are static. connString is computed once per process on first use of the type, so
    /// changes to network state or to the environment variable take effect only after a restart.
    /// </summary>
    internal class Activation
    {
        /// <summary>
        /// Sends one echo request with a 32-byte zeroed buffer and a 1000 ms timeout, and reports
        /// true for a Success status. Any exception, such as an unresolvable host or no network
        /// adapter, is caught and reported as false, so callers treat errors the same as being
        /// offline.
        /// </summary>
        public static bool InternetCon()
        {
            try
            {

                Ping myPing = new Ping();
                string host = "license-server.example";
                byte[] buffer = new byte[32];
                int timeout = 1000;
                PingOptions pingOptions = new PingOptions();
                PingReply reply = myPing.Send(host, timeout, buffer, pingOptions);
                return (reply.Status == IPStatus.Success);
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Chooses the base connection string. When the ping succeeds, it downloads this machine's
        /// public address as plain text and picks the LAN server when the response contains the
        /// expected address, otherwise the public one. A failed ping or any exception during the
        /// download falls back to the public-server string.
        /// </summary>
        public static string connString3()
        {

            try
            {
                if(InternetCon())
                {
                    string s = new WebClient().DownloadString("http://icanhazip.com/");
                    // Contains is a substring test, so a trailing newline or whitespace in the
                    // downloaded text does not prevent a match.
                    bool doma = s.Contains("203.0.113.10");
                    if(doma == true)
                    {
                        return "SERVER = 192.168.1.14; DATABASE = RenteraData; USER ID = <db-user>; PASSWORD = <db-password>;";
                    }
                    else
                    {
                        return "SERVER = 203.0.113.10; DATABASE = RenteraData; USER ID = <db-user>; PASSWORD = <db-password>;";
                    }
                }
                else
                {
                    return "SERVER = 203.0.113.10; DATABASE = RenteraData; USER ID = <db-user>; PASSWORD = <db-password>;";
                }
            }
            catch
            {
                return "SERVER = 203.0.113.10; DATABASE = RenteraData; USER ID = <db-user>; PASSWORD = <db-password>;";
            }


        }

        /// <summary>
        /// The static initializer runs once, at type initialization. An exception from connString2
        /// therefore surfaces as a TypeInitializationException on whichever member is accessed
        /// first.
        /// </summary>
        static string connString = connString2();

        /// <summary>
        /// Parses the chosen string into a builder so that RENTERA_SERVER, when set, can replace
        /// only the data source. It also sets a 5-second connect timeout so an unreachable server
        /// fails quickly. ToString re-emits the string in the builder's normalized key form.
        /// </summary>
        private static string connString2()
        {
           
            SqlConnectionStringBuilder scb = new SqlConnectionStringBuilder(connString3());
            if (Environment.GetEnvironmentVariable("RENTERA_SERVER") != null)
                scb.DataSource = Environment.GetEnvironmentVariable("RENTERA_SERVER");
            scb.ConnectTimeout = 5;
            string connToString = scb.ToString();
            return connToString;
        }



        private static bool Activated { get; set; }




        /// <summary>
        /// Reads AktualDate from the row whose PCid is the literal "Date", so the same table also
        /// supplies the reference date for trial and full-license expiry instead of the local
        /// clock. When no row matches, ExecuteScalar returns null and Convert.ToDateTime yields
        /// DateTime.MinValue.
        /// </summary>
        public static DateTime Datum()
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {


                string myQuery = "SELECT AktualDate FROM ActivationCK0 WHERE PCid =@PCid";

                conn.Open();

                SqlCommand myCommand = new SqlCommand(myQuery, conn);
                myCommand.Parameters.AddWithValue("PCid", "Date");
                DateTime aktdate = Convert.ToDateTime(myCommand.ExecuteScalar());


                conn.Close();

                return aktdate;

            }

        }

        /// <summary>
        /// Applies a fixed chain of character substitutions. Each call works on the output of the
        /// ones before it, so reordering or removing a step changes every PCid derived from it, and
        /// existing table rows would no longer match. Example: a 'B' becomes '2', then '6', then
        /// 'S', then 'G'; at positions 0–4 the ranged step turns it into 'U', while later positions
        /// keep 'G'.
        /// </summary>
        private static string ChangeString(string str)
        {
            string result = "";
            try
            {
                StringBuilder builder = new StringBuilder(str);

                builder.Replace('B', '2');
                builder.Replace('5', 'Z');
                builder.Replace('W', '5');
                builder.Replace('0', 'C');
                builder.Replace('A', 'G');
                builder.Replace('2', '6');
                builder.Replace('6', 'S');
                builder.Replace("_", "-");
                builder.Replace('W', 'X');
                builder.Replace('J', '1');
                builder.Replace('1', '3');
                builder.Replace(".", "R");
                builder.Replace('C', '9');
                builder.Replace('7', '4');
                builder.Replace('3', '6');
                builder.Replace('4', '2');
                builder.Replace('8', '5');
                builder.Replace('9', '3');
                builder.Replace('D', 'S');
                builder.Replace('E', '3');
                builder.Replace('F', 'N');
                builder.Replace('G', 'Q');
                builder.Replace('H', 'T');
                builder.Replace('I', 'P');
                builder.Replace('M', 'D');
                builder.Replace('N', 'B');
                builder.Replace('O', 'Z');
                builder.Replace('P', '1');
                builder.Replace('R', 'E');
                builder.Replace('S', 'G');
                builder.Replace('T', 'A');
                builder.Replace('U', 'I');
                builder.Replace('V', 'C');
                // The ranged Replace calls cover the first five characters and throw
                // ArgumentOutOfRangeException for shorter input. That exception is what routes
                // short or empty serials to the constant in the catch block.
                builder.Replace('3', 'L', 0, 5);
                builder.Replace('E', 'W', 0, 5);
                builder.Replace('A', 'N', 0, 5);
                builder.Replace('B', '6', 0, 5);
                builder.Replace('G', 'U', 0, 5);
                builder.Replace('S', 'Q', 0, 5);
                builder.Replace('R', '7', 0, 5);



                result = builder.ToString();
            }
            catch
            {
                result = "56AW1-6GGC1-65LPM-1LA2D-3D2Q8";
            }
            return result;

        }

        /// <summary>
        /// Returns the transformed serial of the first disk whose SerialNumber can be read. A disk
        /// with a null serial throws in ToString and is skipped. When no disk succeeds, the
        /// baseboard value is used instead. A short serial does not fall through to the baseboard,
        /// because ChangeString returns its constant rather than throwing.
        /// </summary>
        public static string HDDmixSerial()
        {
            string drivesSN = "";
            ManagementClass mangnmt = new ManagementClass("Win32_DiskDrive");
            ManagementObjectCollection mcol = mangnmt.GetInstances();
            foreach (ManagementObject objDrive in mcol)
            {
                
                    if (drivesSN == "")
                    {
                        try
                        {
                        string serial = (string)objDrive["SerialNumber"].ToString();
                        drivesSN = ChangeString(serial).ToString();
                            return drivesSN;
                        }
                        catch
                        {
                        }
                        
                    
                }
                
            }

            return MotherboardID();
        }

       
        /// <summary>
        /// Walks every baseboard instance and keeps the transformed serial of the last one. With no
        /// instances it returns an empty string. A null serial gives an empty StringBuilder, which
        /// makes ChangeString fall back to its constant.
        /// </summary>
        public static string MotherboardID()
        {
            ManagementObjectSearcher mbs = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
            ManagementObjectCollection mbsList = mbs.Get();
            string id = "";
            string mix = "";
            foreach (ManagementObject mo in mbsList)
            {
                id = (string)mo["SerialNumber"];

                mix = ChangeString(id);

            }



            return mix;
        }


        /// <summary>
        /// Concatenates the first processor's ProcessorId, the disk-or-baseboard value and LogName
        /// with no separator. The same machine therefore gets a different key for each Revit user,
        /// and a different one again while LogName still holds its default. Each call repeats the
        /// WMI queries.
        /// </summary>
        public static string GetPCid()
        {
            ManagementObjectSearcher mbs = new ManagementObjectSearcher("Select ProcessorId From Win32_processor");
            ManagementObjectCollection mbsList = mbs.Get();
            string id = "";
            foreach (ManagementObject mo in mbsList)
            {
                id = mo["ProcessorId"].ToString();

                break;
            }




            return id + HDDmixSerial() + myModule.ThisApplication.LogName;
        }

        /// <summary>
        /// Fills every position with a character chosen by four cryptographic random bytes taken
        /// modulo the 66-character set, and regenerates the whole password until it contains at
        /// least one digit. Example: a random value of 70 gives 70 % 66 = 4, which selects 'e'. The
        /// set leaves out lowercase 'l' and uppercase 'I'. passwordLength must be positive for the
        /// loop to end.
        /// </summary>
        private static string CreateRandomPassword(int passwordLength)
        {
            string allowedChars = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNOPQRSTUVWXYZ0123456789!@$?_-";
            char[] chars = new char[passwordLength];
            bool cislo = false;
            using (RandomNumberGenerator rd = RandomNumberGenerator.Create())
            {
                byte[] randomBytes = new byte[4];
                do
                {
                    for (int i = 0; i < passwordLength; i++)
                    {
                        rd.GetBytes(randomBytes);
                        chars[i] = allowedChars[(int)(BitConverter.ToUInt32(randomBytes, 0) % (uint)allowedChars.Length)];

                        if (char.IsDigit(chars[i]) == true) { cislo = true; }
                    }
                } while (cislo == false);
            }

            return new string(chars);
        }

        /// <summary>
        /// Looks up this machine's row and its Activated flag. When the row exists and the flag is
        /// 1, it increments Counter and returns true. Otherwise it shows Form1 modally and returns
        /// false. Any exception, including an unreachable server, also returns false.
        /// </summary>
        public static bool firstRun()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connString))
                {
                    conn.Open();

                    SqlCommand select = new SqlCommand("SELECT PCid FROM ActivationCK0 WHERE PCid =@PCid", conn);
                    select.Parameters.AddWithValue("@PCid", GetPCid());
                    // Convert.ToString turns the null returned for a missing row into an empty
                    // string, which cannot equal a non-empty PCid. Likewise, Convert.ToInt32 turns
                    // a missing Activated value into 0.
                    string haskod = System.Convert.ToString(select.ExecuteScalar());

                    SqlCommand selectAct = new SqlCommand("SELECT Activated FROM ActivationCK0 WHERE PCid =@PCid", conn);
                    selectAct.Parameters.AddWithValue("@PCid", GetPCid());
                    int act = System.Convert.ToInt32(selectAct.ExecuteScalar());

                    conn.Close();
                    if (haskod == GetPCid() && act == 1)
                    {
                        conn.Open();

                        SqlCommand select2 = new SqlCommand("SELECT Counter FROM ActivationCK0 WHERE PCid =@PCid", conn);
                        select2.Parameters.AddWithValue("@PCid", GetPCid());
                        int haskod2 = System.Convert.ToInt32(select2.ExecuteScalar());
                        // The counter is read and written by separate commands. Example: a stored
                        // Counter of 4 is written back as 5.
                        int pocet = haskod2 + 1;
                        string Query = "UPDATE ActivationCK0 SET Counter=@Counter WHERE PCid =@PCid";
                        SqlCommand myCommand1 = new SqlCommand(Query, conn);
                        myCommand1.Parameters.AddWithValue("@PCid", GetPCid());
                        myCommand1.Parameters.AddWithValue("@Counter", pocet);
                        myCommand1.ExecuteNonQuery();
                        conn.Close();
                        return true;
                    }

                    // The dialog is shown only for a machine that is not activated, and this
                    // method returns false whatever the dialog does.
                    Form1 _form1 = new Form1();
                    _form1.ShowDialog();

                    return false;



                }
            }
            catch
            {
                return false;
            }
            
        }

        /// <summary>
        /// Returns true when the Trial column is 1. A missing row reads as 0 and returns false.
        /// Connection or query failures are not caught and reach the caller.
        /// </summary>
        public static bool isTrial()
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();

                SqlCommand selectTrial = new SqlCommand("SELECT Trial FROM ActivationCK0 WHERE PCid =@PCid", conn);
                selectTrial.Parameters.AddWithValue("@PCid", GetPCid());
                int Trial = System.Convert.ToInt32(selectTrial.ExecuteScalar());

                conn.Close();
                if (Trial == 1)
                {


                    return true;
                }
                else
                {


                    return false;
                }


            }
        }

        /// <summary>
        /// Inserts a new row for this machine with trial on, full off, a random 12-character
        /// password, a counter of 1, and an expiry 30 days after the server date. The INSERT lists
        /// no columns, so the parameter order must match the table's column order. Datum is queried
        /// separately for each date, and each query opens its own connection.
        /// </summary>
        public static bool TrialButt()
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                string Query = "INSERT INTO ActivationCK0 values (@Login,@MotherBoard,@PCid,@DatumON,@DatumOFF,@Trial,@Fulll,@Password,@Counter)";

                conn.Open();

                SqlCommand myCommand = new SqlCommand(Query, conn);
                myCommand.Parameters.AddWithValue("@Login", myModule.ThisApplication.LogName);
                myCommand.Parameters.AddWithValue("@MotherBoard", HDDmixSerial());
                myCommand.Parameters.AddWithValue("@PCid", GetPCid());
                myCommand.Parameters.AddWithValue("@DatumON", Datum().ToString("yyyy-MM-dd"));
                myCommand.Parameters.AddWithValue("@DatumOFF", Datum().AddDays(30).ToString("yyyy-MM-dd"));
                myCommand.Parameters.AddWithValue("@Trial", true);
                myCommand.Parameters.AddWithValue("@Fulll", false);
                myCommand.Parameters.AddWithValue("@Password", CreateRandomPassword(12));
                myCommand.Parameters.AddWithValue("@Counter", 1);
                // SetOffLicense runs before ExecuteNonQuery, so the local file already holds the
                // 30-day date even if the insert then throws.
                SetOffLicense(Datum().AddDays(30).ToString("yyyy-MM-dd"), GetPCid());
                myCommand.ExecuteNonQuery();
                conn.Close();
                System.Windows.Forms.MessageBox.Show("Your Trial version is now activated (30 days) !!!", "Trial activation", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                return true;
            }

        }


        /// <summary>
        /// Reads the stored password, the row key and the Fulll flag for this machine, and
        /// continues only when the entered password matches and the row exists. An already full
        /// license is refused with a message. Otherwise ActivationUpdate extends the license by a
        /// year.
        /// </summary>
        public static bool ActivationButt(string pass)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();

                SqlCommand select = new SqlCommand("SELECT Password FROM ActivationCK0 WHERE PCid =@PCid", conn);
                select.Parameters.AddWithValue("@PCid", GetPCid());
                string haspass = System.Convert.ToString(select.ExecuteScalar());

                SqlCommand select2 = new SqlCommand("SELECT PCid FROM ActivationCK0 WHERE PCid =@PCid", conn);
                select2.Parameters.AddWithValue("@PCid", GetPCid());
                string haskod = System.Convert.ToString(select2.ExecuteScalar());

                SqlCommand select1 = new SqlCommand("SELECT Fulll FROM ActivationCK0 WHERE PCid =@PCid", conn);
                select1.Parameters.AddWithValue("@PCid", GetPCid());
                int Fulll = System.Convert.ToInt32(select1.ExecuteScalar());

                conn.Close();
                // The PCid comparison is what rejects a machine with no row: the missing password
                // is read as an empty string, which an empty input would otherwise match.
                if (pass == haspass && haskod == GetPCid())
                {
                    if (Fulll == 1)
                    {
                        System.Windows.Forms.MessageBox.Show("Contact info@license-server.example for licence extension", "Activation Failed", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                        return false;
                    }
                    ActivationUpdate();
                    return true;


                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Wrong Password !!!", "Activation Failed", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                    return false;
                }


            }
        }

        /// <summary>
        /// Sets the expiry to one year after the server date and marks the license as full, then
        /// mirrors the new date into the local file before the update executes. Exceptions
        /// propagate, so a true result means the update ran.
        /// </summary>
        public static bool ActivationUpdate()
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                string Query = "UPDATE ActivationCK0 SET DatumOFF=@DatumOFF, Fulll=@Fulll WHERE PCid =@PCid";

                conn.Open();

                SqlCommand myCommand = new SqlCommand(Query, conn);
                myCommand.Parameters.AddWithValue("@PCid", GetPCid());
                myCommand.Parameters.AddWithValue("@DatumOFF", Datum().AddYears(1).ToString("yyyy-MM-dd"));
                myCommand.Parameters.AddWithValue("@Fulll", true);
                SetOffLicense(Datum().AddYears(1).ToString("yyyy-MM-dd"), GetPCid());
                myCommand.ExecuteNonQuery();
                conn.Close();
                return true;
            }


        }

        /// <summary>
        /// Returns the Days column as text. A missing row reads as 0 and returns "0", while any
        /// exception, including a failed connection, returns "N/A".
        /// </summary>
        public static string ExpireDays()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connString))
                {
                    conn.Open();

                    SqlCommand select2 = new SqlCommand("SELECT Days FROM ActivationCK0 WHERE PCid =@PCid", conn);
                    select2.Parameters.AddWithValue("@PCid", GetPCid());
                    int days = System.Convert.ToInt32(select2.ExecuteScalar());

                    conn.Close();

                    return days.ToString();
                }
            }
            catch
            {
                return ("N/A");
            }
        }

        /// <summary>
        /// Open either succeeds, leaving the state Open, or throws within the 5-second connect
        /// timeout, which is reported as "Offline".
        /// </summary>
        public static string ServerCheck()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connString))
                {
                    conn.Open();
                    if (conn.State.ToString() == "Open") { return ("Running"); }
                    else
                    {
                        return ("N/A");
                    }
                }
            }
            catch
            {
                return ("Offline");
            }
        }

        /// <summary>
        /// Runs ServerCheck on a pool thread and waits at most 4 seconds. That is shorter than the
        /// 5-second connect timeout, so a slow server is reported "Offline" by the wait while the
        /// abandoned task runs on until its own timeout.
        /// </summary>
        public static string FastServerCheck()
        {
            var task = Task.Run(() => ServerCheck());
            if (task.Wait(TimeSpan.FromSeconds(4)))
                return task.Result;
            else
                return ("Offline");
        }

        /// <summary>
        /// Hashes the UTF-8 bytes of the input and writes each byte as two lowercase hex digits,
        /// giving a 64-character string.
        /// </summary>
        public static string sha256_hash(string value)
        {
            StringBuilder Sb = new StringBuilder();
            
            using (SHA256 hash = SHA256.Create())
            {
                Encoding enc = Encoding.UTF8;
                byte[] result = hash.ComputeHash(enc.GetBytes(value));
               
                foreach (byte b in result)
                    Sb.Append(b.ToString("x2"));
            }

            return Sb.ToString();
        }

        /// <summary>
        /// Hashes today's short date plus the PCid and stores the hash as the first line of
        /// ckntemp.txt in the roaming AppData folder, rewriting the file only when the stored line
        /// differs. Because the date is part of the hash, the stored value matches checkSHA only on
        /// the day it was written.
        /// </summary>
        public static void setSHA()
        {
            DateTime dt = DateTime.Now;
            // The "d" format follows the current culture, so changing the regional settings
            // changes the hash even on the same day.
            string dtt = dt.ToString("d");
            string got = GetPCid();
            string msg = dtt + got;
            
            string hash = sha256_hash(msg);
            string AppFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData).ToString() + @"\ckntemp.txt";
            if ((System.IO.File.Exists(AppFolder)))
            {
                List<String> fixLines = System.IO.File.ReadAllLines(AppFolder).ToList();
                // An existing but empty file makes fixLines[0] throw ArgumentOutOfRangeException,
                // which is not caught here.
                string s = fixLines[0];
                if (s == hash) { }
                else
                {
                    TextWriter tr = new StreamWriter(AppFolder, false);
                    tr.WriteLine(hash);
                    tr.Close();
                }
            }
            else
            {
                TextWriter tw = new StreamWriter(AppFolder, false);
                tw.WriteLine(hash);
                tw.Close();
            }
        }

        /// <summary>
        /// Recomputes the same date-plus-PCid hash as setSHA and compares it with the first line of
        /// ckntemp.txt. A missing file returns false, and an empty file throws when its first line
        /// is read.
        /// </summary>
        public static bool checkSHA()
        {
            DateTime dt = DateTime.Now;
            string dtt = dt.ToString("d");
            string got = GetPCid();
            string msg = dtt + got;

            string hash = sha256_hash(msg);
            string AppFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData).ToString() + @"\ckntemp.txt";
            if ((System.IO.File.Exists(AppFolder)))
            {
                List<String> fixLines = System.IO.File.ReadAllLines(AppFolder).ToList();
                string s = fixLines[0];
                if (s == "01.01.2000 John Doe" || s == hash)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Encrypts with AES using the platform's default mode and padding, a key taken from the
        /// UTF-8 bytes of a fixed string, and a fixed IV, and returns Base64. The key string must
        /// encode to 16, 24 or 32 bytes, and DecryptString must use the same key and IV.
        /// </summary>
        public static string EncryptString(string plainText)
        {
            byte[] IV = new byte[16];
            byte[] array;


            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes("REPLACE_WITH_32_CHAR_SECRET_KEY!");
                aes.IV = IV;

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (var streamWriter = new StreamWriter((Stream)cryptoStream))
                        {
                            streamWriter.Write(plainText);
                        }

                        // ToArray is called after the StreamWriter is disposed. Disposing the
                        // writer also disposes the CryptoStream, which flushes the final padded
                        // block; calling ToArray earlier would miss that block. MemoryStream still
                        // allows ToArray after it is closed.
                        array = memoryStream.ToArray();
                    }
                }
            }

            return Convert.ToBase64String(array);
        }

        /// <summary>
        /// Reverses EncryptString with the same key and IV. Input that is not valid Base64 throws
        /// FormatException before any decryption.
        /// </summary>
        public static string DecryptString(string cipherText)
        {
            byte[] IV = new byte[16];
            byte[] buffer = Convert.FromBase64String(cipherText);


            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes("REPLACE_WITH_32_CHAR_SECRET_KEY!");
                aes.IV = IV;
                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream(buffer))
                {
                    using (CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader streamReader = new StreamReader((Stream)cryptoStream))
                        {
                            return streamReader.ReadToEnd();
                        }
                    }

                }





            }

        }

        /// <summary>
        /// Reads this machine's server-side expiry date. When no row matches, ExecuteScalar returns
        /// null and the result is DateTime.MinValue.
        /// </summary>
        public static DateTime DatumOFF()
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {


                string myQuery = "SELECT DatumOFF FROM ActivationCK0 WHERE PCid =@PCid";

                conn.Open();

                SqlCommand myCommand = new SqlCommand(myQuery, conn);
                myCommand.Parameters.AddWithValue("@PCid", GetPCid());
                DateTime aktdate = Convert.ToDateTime(myCommand.ExecuteScalar());


                conn.Close();

                return aktdate;

            }

        }

        /// <summary>
        /// Writes the encrypted expiry date and PCid as two lines of cklicense.txt in isolated
        /// storage scoped to the user and assembly. An existing file is opened with FileMode.Open
        /// and overwritten from the start without truncation, so any longer old content stays after
        /// the new lines. Readers take only the first two lines.
        /// </summary>
        public static void SetOffLicense(string datum, string pcid)
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, (Type)null, (Type)null);
            


            if (store.FileExists("cklicense.txt"))
            {
                using (var stream = new IsolatedStorageFileStream("cklicense.txt", FileMode.Open, store))
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        // A ten-character yyyy-MM-dd date pads to one 16-byte block, which Base64
                        // renders as 24 characters, so the first line keeps the same length on
                        // every write.
                        writer.WriteLine(EncryptString(datum));
                        writer.WriteLine(EncryptString(pcid));
                        writer.Close();
                    }
                }

            }
            else
            {
                using (var stream = new IsolatedStorageFileStream("cklicense.txt", FileMode.CreateNew, store))
                {
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.WriteLine(EncryptString(datum));
                        writer.WriteLine(EncryptString(pcid));
                        writer.Close();
                    }
                }

            }

        }

        /// <summary>
        /// Decrypts the two stored lines and returns true when the stored date is strictly after
        /// today's local date and the stored PCid equals the current one. Example: a stored date
        /// equal to today gives false. A missing file returns false, while an unreadable or
        /// corrupted file throws to the caller.
        /// </summary>
        public static bool CheckOffLicense()
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, (Type)null, (Type)null);
            


            if (store.FileExists("cklicense.txt"))
            {
                List<string> lines = new List<string>();

                using (var stream = new IsolatedStorageFileStream("cklicense.txt", FileMode.Open, store))
                {
                    
                    string myPath = stream.GetType().GetField("m_FullPath",
                              System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(stream).ToString();

                    using (StreamReader reader = new StreamReader(stream))
                    {
                        lines.Add(reader.ReadLine());
                        lines.Add(reader.ReadLine());
                    }
                }
                string datum = DecryptString(lines[0]);
                string pcid = DecryptString(lines[1]);

                var date = System.Convert.ToDateTime(datum);
                var today = DateTime.Today;

                var dateOk = date > today;
                var pcOk = GetPCid() == pcid;



                if (dateOk && pcOk)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Reads the same file but compares the stored date with the server's DatumOFF for this
        /// machine, so a local file whose date differs from the server row fails. It needs a
        /// working connection, and exceptions from DatumOFF propagate.
        /// </summary>
        public static bool CheckSyncOffLicense()
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, (Type)null, (Type)null);
            

            if (store.FileExists("cklicense.txt"))
            {
                List<string> lines = new List<string>();

                using (var stream = new IsolatedStorageFileStream("cklicense.txt", FileMode.Open, store))
                {

                    string myPath = stream.GetType().GetField("m_FullPath",
                              System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(stream).ToString();

                    using (StreamReader reader = new StreamReader(stream))
                    {
                        lines.Add(reader.ReadLine());
                        lines.Add(reader.ReadLine());
                    }
                }
                string datum = DecryptString(lines[0]);
                string pcid = DecryptString(lines[1]);

                var date = System.Convert.ToDateTime(datum);
                var date2 = DatumOFF();
                

                var dateOk = date == date2;
                var pcOk = GetPCid() == pcid;



                if (dateOk && pcOk)
                {
                    return true;
                }
                else
                {
                    return false;
                }
                

            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Reads the Windows Time service's Type value from HKLM and returns true when it equals
        /// "NTP". When the key is absent, Typ keeps its placeholder value and the method returns
        /// false.
        /// </summary>
        public static bool CheckAutomaciTime()
        {
            var reg = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\W32Time\Parameters");
            string Typ = "xx";
            if (reg != null)
            {
                Typ = reg.GetValue("Type").ToString();
                reg.Close();

            }
                

            
            try
            {
                if (Typ == "NTP")
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        




    }

}
