/*
 * Licenses the program against the SQL Server table ActivationCK0, where each row is keyed by a
 * machine id, and keeps an encrypted copy of the expiry date in isolated storage for checks made
 * without the server. GetPCid builds that id from the first processor id, a character-substituted
 * disk or baseboard serial, and ThisApplication.LogName; every query and the local file use it, so
 * LogName must be set before any check runs. A trial inserts a row expiring 30 days after the date
 * held in the row whose PCid is "Date", and activation with the row's stored password extends it
 * to one year; both also rewrite the local license file. CheckOffLicense tests that file against
 * today, CheckSyncOffLicense against the server, and setSHA/checkSHA keep a separate per-day hash
 * file in AppData.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using myModule;

namespace DLL
{
    internal class Activation
    {
        /// <summary>
        /// Sends one ping with a 32-byte buffer and a 1000 ms timeout; any exception, such as a
        /// failed name lookup, is reported as offline rather than thrown.
        /// </summary>
        public static bool InternetCon()
        {
            try
            {
                Ping myPing = new Ping();
                String host = "rentera.example";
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
        public static string connString3()
        {
            try
            {
                if (InternetCon())
                {
                    bool contains = new System.Net.WebClient().DownloadString("http://icanhazip.com/").Contains("203.0.113.10");

                    if (contains)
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
        /// An environment variable RENTERA_SERVER, when set, replaces only the server part and
        /// keeps database and credentials. ConnectTimeout of 5 seconds bounds every Open in this
        /// class.
        /// </summary>
        private static string connString2()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connString3());
            if (Environment.GetEnvironmentVariable("RENTERA_SERVER") != null)
                builder.DataSource = Environment.GetEnvironmentVariable("RENTERA_SERVER");
            builder.ConnectTimeout = 5;
            return builder.ToString();
        }
        /// <summary>
        /// Evaluated once in the static initializer, so the ping and the address lookup run once
        /// per process, and a later change of network or of RENTERA_SERVER is not picked up.
        /// </summary>
        private static string connString = connString2();
        private static bool Activated { get; set; }
        /// <summary>
        /// Reads the reference date used for every expiry, from AktualDate in the row whose PCid is
        /// the literal "Date" rather than the machine id. When there is no such row, ExecuteScalar
        /// returns null and Convert.ToDateTime yields DateTime.MinValue, while a NULL column value
        /// throws.
        /// </summary>
        public static DateTime Datum()
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                string str = "SELECT AktualDate FROM ActivationCK0 WHERE PCid =@PCid";
                conn.Open();
                SqlCommand cmdd = new SqlCommand(str, conn);
                cmdd.Parameters.AddWithValue("PCid", "Date");

                DateTime Dat = Convert.ToDateTime(cmdd.ExecuteScalar());
                conn.Close();

                return Dat;
            }
        }
        static string ChangeString(string str)
        {
            string retun = "";
            try
            {
                StringBuilder sb = new StringBuilder(str);
                sb.Replace('B', '2');
                sb.Replace('5', 'Z');
                sb.Replace('W', '5');
                sb.Replace('0', 'C');
                sb.Replace('A', 'G');
                sb.Replace('2', '6');
                sb.Replace('6', 'S');
                sb.Replace("_", "-");
                sb.Replace('W', 'X');
                sb.Replace('J', '1');
                sb.Replace('1', '3');
                sb.Replace(".", "R");
                sb.Replace('C', '9');

                sb.Replace('7', '4');
                sb.Replace('3', '6');
                sb.Replace('4', '2');
                sb.Replace('8', '5');
                sb.Replace('9', '3');

                sb.Replace('D', 'S');
                sb.Replace('E', '3');
                sb.Replace('F', 'N');
                sb.Replace('G', 'Q');
                sb.Replace('H', 'T');
                sb.Replace('I', 'P');
                sb.Replace('M', 'D');
                sb.Replace('N', 'B');
                sb.Replace('O', 'Z');
                sb.Replace('P', '1');
                sb.Replace('R', 'E');
                sb.Replace('S', 'G');
                sb.Replace('T', 'A');
                sb.Replace('U', 'I');
                sb.Replace('V', 'C');

                // These range-limited replacements throw ArgumentOutOfRangeException when the text
                // has fewer than five characters. A null or empty serial behaves the same, because
                // the StringBuilder then starts empty, so such input ends in the catch and returns
                // the fixed fallback.
                sb.Replace('3', 'L', 0, 5);
                sb.Replace('E', 'W', 0, 5);
                sb.Replace('A', 'N', 0, 5);
                sb.Replace('B', '6', 0, 5);
                sb.Replace('G', 'U', 0, 5);
                sb.Replace('S', 'Q', 0, 5);
                sb.Replace('R', '7', 0, 5);



                retun = sb.ToString();
            }
            catch
            {
                retun = "56AW1-6GGC1-65LPM-1LA2D-3D2Q8";
            }

            return retun;


        }
        /// <summary>
        /// Returns the mapped serial of the first disk whose SerialNumber reads without an
        /// exception. A missing serial makes ToString throw, and that disk is skipped. When no disk
        /// succeeds, it falls back to the baseboard serial.
        /// </summary>
        public static string HDDmixSerial()
        {
            {
                string retun = "";

                ManagementClass mangnmt = new ManagementClass("Win32_DiskDrive");
                ManagementObjectCollection mcol = mangnmt.GetInstances();
                foreach (ManagementObject strt in mcol)
                {


                    if (retun == "")
                    {
                        try
                        {
                            string preserial = strt["SerialNumber"].ToString();

                            retun = ChangeString(preserial);

                            return retun;
                        }
                        catch
                        {


                        }
                    }
                }

                retun = MotherboardID();
                return retun;

            }
        }
        /// <summary>
        /// When several baseboards are reported, the last one wins. With none, it returns an empty
        /// string, and a null serial goes through ChangeString's fallback.
        /// </summary>
        public static string MotherboardID()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
            ManagementObjectCollection information = searcher.Get();
            string mm = "";
            string pp = "";
            foreach (ManagementObject obj in information)
            {
                mm = (string)obj["SerialNumber"];
                pp = ChangeString(mm);


            }

            return pp;
        }
        /// <summary>
        /// Only the first processor is read; if none exists, or its ProcessorId is null, the call
        /// throws. Because LogName is appended last, the same machine gives a different id while
        /// LogName still holds its default "xx" than after ThisApplication.dll has stored the Revit
        /// user name.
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
            return id + HDDmixSerial() + ThisApplication.LogName;

        }
        /// <summary>
        /// Fills every position with a character picked by a fresh 4-byte random value modulo the
        /// 66-character alphabet, which leaves out 'l' and 'I'. If no digit appears, the whole
        /// string is regenerated. wasDigit is only ever set to true, and the loop ends as soon as
        /// it is.
        /// </summary>
        private static string CreateRandomPassword(int passwordLength)
        {
            string _allowedChars = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNOPQRSTUVWXYZ0123456789!@$?_-";
            char[] chars = new char[passwordLength];
            bool wasDigit = false;

            using (RandomNumberGenerator rd = RandomNumberGenerator.Create())
            {
                byte[] randomBytes = new byte[4];
                do
                {
                    for (int i = 0; i < passwordLength; i++)
                    {
                        rd.GetBytes(randomBytes);
                        chars[i] = _allowedChars[(int)(BitConverter.ToUInt32(randomBytes, 0) % (uint)_allowedChars.Length)];

                        if (Char.IsDigit(chars[i]))
                        {
                            wasDigit = true;
                        }
                    }
                }
                while
                    (wasDigit == false);//  Generate string of random chars. Loop until password have a Digit
            }

            return new string(chars);
        }
        /// <summary>
        /// Treats the machine as licensed only when a row with its id exists and Activated is 1; in
        /// that case the usage Counter is read and written back one higher. Otherwise Form1 is
        /// shown modally and false is returned, whatever happens in that dialog. Any exception,
        /// including an unreachable server, also returns false without showing the form.
        /// </summary>
        public static bool firstRun()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connString))
                {
                    conn.Open();
                    SqlCommand cmd = new SqlCommand("SELECT PCid FROM ActivationCK0 WHERE PCid =@PCid", conn);
                    cmd.Parameters.AddWithValue("@PCid", GetPCid());
                    string PCid = Convert.ToString(cmd.ExecuteScalar());

                    SqlCommand cmd2 = new SqlCommand("SELECT Activated FROM ActivationCK0 WHERE PCid =@PCid", conn);
                    cmd2.Parameters.AddWithValue("@PCid", GetPCid());
                    int Activated = Convert.ToInt32(cmd2.ExecuteScalar());

                    // The connection is closed and then reopened on the same SqlConnection object,
                    // which SqlConnection allows.
                    conn.Close();

                    if (PCid == GetPCid() && Activated == 1)
                    {
                        conn.Open();
                        SqlCommand cmd3 = new SqlCommand("SELECT Counter FROM ActivationCK0 WHERE PCid =@PCid", conn);
                        cmd3.Parameters.AddWithValue("@PCid", GetPCid());
                        int Count = Convert.ToInt32(cmd3.ExecuteScalar());
                        int iter = Count + 1;

                        string str3 = "UPDATE ActivationCK0 SET Counter=@Counter WHERE PCid =@PCid";

                        SqlCommand cmdd = new SqlCommand(str3, conn);
                        cmdd.Parameters.AddWithValue("@PCid", GetPCid());
                        cmdd.Parameters.AddWithValue("@Counter", iter);
                        cmdd.ExecuteNonQuery();
                        conn.Close();
                        return true;

                    }
                    else
                    {
                        Form1 f = new Form1();
                        f.ShowDialog();

                        return false;
                    }
                }
            }

            catch
            {
                return false;
            }

        }
        /// <summary>
        /// A missing row makes ExecuteScalar return null, which Convert.ToInt32 turns into 0, so an
        /// unknown machine reads as not on trial. A bit column arrives as bool, and true converts
        /// to 1.
        /// </summary>
        public static bool isTrial()
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                SqlCommand cmd2 = new SqlCommand("SELECT Trial FROM ActivationCK0 WHERE PCid =@PCid", conn);
                cmd2.Parameters.AddWithValue("@PCid", GetPCid());
                int Activated = Convert.ToInt32(cmd2.ExecuteScalar());

                conn.Close();

                if (Activated == 1)
                { return true; 
                }
             else
                 { 
                    return false;
                 }
            }

        }
        /// <summary>
        /// Creates the trial row. The INSERT has no column list, so the nine values must match the
        /// table's column order. DatumON is the reference date and DatumOFF that date plus 30 days,
        /// both formatted yyyy-MM-dd.
        /// </summary>
        public static bool TrialButt()
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {

                string str2 = "INSERT INTO ActivationCK0 values (@Login,@MotherBoard,@PCid,@DatumON,@DatumOFF,@Trial,@Fulll,@Password,@Counter)";
                conn.Open();

                SqlCommand cmd = new SqlCommand(str2, conn);
                cmd.Parameters.AddWithValue("@Login", ThisApplication.LogName);
                cmd.Parameters.AddWithValue("@MotherBoard", HDDmixSerial());
                cmd.Parameters.AddWithValue("@PCid", GetPCid());
                cmd.Parameters.AddWithValue("@DatumON", Datum().ToString("yyyy-MM-dd"));
                DateTime NextDay = Datum();
                NextDay = NextDay.AddDays(30);
                cmd.Parameters.AddWithValue("@DatumOFF", NextDay.ToString("yyyy-MM-dd"));
                cmd.Parameters.AddWithValue("@Trial", true);
                cmd.Parameters.AddWithValue("@Fulll", false);
                cmd.Parameters.AddWithValue("@Password", CreateRandomPassword(12));
                cmd.Parameters.AddWithValue("@Counter", 1);

                // The local license file gets the same expiry, and it is written before
                // ExecuteNonQuery, so it is already updated when the insert throws, for example on
                // a duplicate or a failed connection.
                NextDay = Datum();
                NextDay = NextDay.AddDays(30);
                SetOffLicense(NextDay.ToString("yyyy-MM-dd"), GetPCid());
                cmd.ExecuteNonQuery();


                conn.Close();

                MessageBox.Show("Your Trial version is now activated (30 days) !!!", "Trial activation", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return true;
            }


        }
        /// <summary>
        /// Activation needs the entered text to equal the Password stored for this machine's row.
        /// With no row, both lookups give empty strings, and the id test then fails. A row already
        /// marked Fulll is refused with a message instead of being extended again.
        /// </summary>
        public static bool ActivationButt(string pass)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                SqlCommand cmdpassword = new SqlCommand("SELECT Password FROM ActivationCK0 WHERE PCid =@PCid", conn);
                cmdpassword.Parameters.AddWithValue("@PCid", GetPCid());
                string sqlpass = Convert.ToString(cmdpassword.ExecuteScalar());

                SqlCommand cmdpcid = new SqlCommand("SELECT PCid FROM ActivationCK0 WHERE PCid =@PCid", conn);
                cmdpcid.Parameters.AddWithValue("@PCid", GetPCid());
                string PCid = Convert.ToString(cmdpcid.ExecuteScalar());

                SqlCommand cmd2 = new SqlCommand("SELECT Fulll FROM ActivationCK0 WHERE PCid =@PCid", conn);
                cmd2.Parameters.AddWithValue("@PCid", GetPCid());
                int flullv = Convert.ToInt32(cmd2.ExecuteScalar());

                conn.Close();

                if (pass == sqlpass && PCid == GetPCid())
                {
                    if (flullv == 1)
                    {
                        MessageBox.Show("Contact info@rentera.example for licence extension", "Activation Failed", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        return false;
                    }

                    ActivationUpdate();

                    return true;
                }
                else
                {
                    MessageBox.Show("Wrong Password !!!", "Activation Failed", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }
            }
        }
        /// <summary>
        /// Sets DatumOFF to the reference date plus one year and marks the row Fulll, then writes
        /// the same date to the local file. The local write again happens before the UPDATE runs.
        /// </summary>
        public static bool ActivationUpdate()
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {


                string str3 = "UPDATE ActivationCK0 " +
                                "SET DatumOFF=@DatumOFF, Fulll=@Fulll " +
                                "WHERE PCid =@PCid";
                conn.Open();

                SqlCommand cmdd = new SqlCommand(str3, conn);
                cmdd.Parameters.AddWithValue("@PCid", GetPCid());
                DateTime NextMonth = Datum();
                NextMonth = NextMonth.AddYears(1);
                cmdd.Parameters.AddWithValue("@DatumOFF", NextMonth.ToString("yyyy-MM-dd"));
                cmdd.Parameters.AddWithValue("@Fulll", true);

                NextMonth = Datum();
                NextMonth = NextMonth.AddYears(1);
                SetOffLicense(NextMonth.ToString("yyyy-MM-dd"), GetPCid());

                cmdd.ExecuteNonQuery();
                conn.Close();
                return true;
            }
        }
        /// <summary>
        /// Returns the Days column as text: "0" when the row is missing and "N/A" on any error.
        /// </summary>
        public static string ExpireDays()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connString))
                {
                    conn.Open();
                    SqlCommand cmd2 = new SqlCommand("SELECT Days FROM ActivationCK0 WHERE PCid =@PCid", conn);
                    cmd2.Parameters.AddWithValue("@PCid", GetPCid());
                    int Expire = Convert.ToInt32(cmd2.ExecuteScalar());

                    conn.Close();

                    return Expire.ToString();
                }
            }
            catch
            {
                return "N/A";
            }
        }
        /// <summary>
        /// Open either succeeds or throws, so in practice this returns "Running" or "Offline".
        /// </summary>
        public static string ServerCheck()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connString))
                {
                    conn.Open();

                    if (conn.State.ToString() == "Open")
                    {
                        return "Running";
                    }
                    else
                    {
                        return "N/A";
                    }
                }
            }
            catch
            {
                return "Offline";
            }

        }
        /// <summary>
        /// Caps the check at 4 seconds, shorter than the 5-second connect timeout, so a slow server
        /// reports "Offline". The task is not cancelled and keeps running in the background after
        /// the wait gives up.
        /// </summary>
        public static string FastServerCheck()
        {
            var task = Task.Run(() => ServerCheck());
            if (task.Wait(TimeSpan.FromSeconds(4)))
                return task.Result;
            else
                return "Offline";
        }
        /// <summary>
        /// Returns the SHA-256 of the UTF-8 bytes as 64 lowercase hex characters.
        /// </summary>
        public static string sha256_hash(string value)
        {
            StringBuilder Sb = new StringBuilder();

            using (SHA256 hash = SHA256Managed.Create())
            {
                Encoding enc = Encoding.UTF8;
                Byte[] result = hash.ComputeHash(enc.GetBytes(value));

                foreach (Byte b in result)
                    Sb.Append(b.ToString("x2"));
            }

            return Sb.ToString();
        }
        /// <summary>
        /// Stores the hash of today's short date, in the current culture's "d" format, joined with
        /// the machine id as the first line of ckntemp.txt in AppData. The file is rewritten only
        /// when that line differs. An empty existing file makes sources[0] throw.
        /// </summary>
        public static void setSHA()
        {
            DateTime aDate = DateTime.Now;
            string s = aDate.ToString("d");
            string user = GetPCid();
            string hash = sha256_hash(s + user);
            string filePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + "\\ckntemp.txt";

            if (File.Exists(filePath))
            {
                List<string> sources = File.ReadAllLines(filePath).ToList();
                string defVersion = sources[0];

                if (defVersion == hash)
                {
                }
                else
                {
                    TextWriter tw = new StreamWriter(filePath, false);
                    tw.WriteLine(hash);
                    tw.Close();

                }

            }
            else
            {
                TextWriter tw = new StreamWriter(filePath, false);
                tw.WriteLine(hash);
                tw.Close();

            }


        }
        /// <summary>
        /// Accepts the file only if its first line equals today's hash, so a value written by
        /// setSHA passes only on the day, culture and machine id it was made with. One fixed
        /// literal line is also accepted. A missing file gives false, and an empty one throws.
        /// </summary>
        public static bool checkSHA()
        {
            DateTime aDate = DateTime.Now;
            string s = aDate.ToString("d");
            string user = GetPCid();
            string hash = sha256_hash(s + user);
            string filePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + "\\ckntemp.txt";

            if (File.Exists(filePath))
            {
                List<string> sources = File.ReadAllLines(filePath).ToList();
                string defVersion = sources[0];

                if (defVersion == "01.01.2000 Jane Doe")
                {
                    return true;
                }
                else if (defVersion == hash)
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
        /// AES with the library defaults (CBC, PKCS7) and a fixed key and IV, so the same text
        /// always gives the same Base64 output. DecryptString must use the identical key and IV.
        /// The key string's UTF-8 bytes must be 16, 24 or 32 long, or setting Key throws.
        /// </summary>
        public static string EncryptString(string plainText)
        {
            byte[] iv = new byte[16];
            byte[] array;

            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes("REPLACE-WITH-32-CHAR-SECRET-KEY!");
                aes.IV = iv;

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream((Stream)memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter streamWriter = new StreamWriter((Stream)cryptoStream))
                        {
                            streamWriter.Write(plainText);
                        }

                        // Read only after the StreamWriter is disposed, which also closes the
                        // CryptoStream and writes the final padded block. Reading earlier would
                        // miss that block.
                        array = memoryStream.ToArray();
                    }
                }
            }

            return Convert.ToBase64String(array);
        }
        /// <summary>
        /// Invalid Base64 throws FormatException, and text encrypted with another key or IV throws
        /// CryptographicException on padding. Neither is caught here or in the callers.
        /// </summary>
        public static string DecryptString(string cipherText)
        {
            byte[] iv = new byte[16];
            byte[] buffer = Convert.FromBase64String(cipherText);

            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes("REPLACE-WITH-32-CHAR-SECRET-KEY!");
                aes.IV = iv;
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
        /// This machine's expiry as stored on the server; a missing row gives DateTime.MinValue.
        /// </summary>
        public static DateTime DatumOFF()
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                string str = "SELECT DatumOFF FROM ActivationCK0 WHERE PCid =@PCid";
                conn.Open();
                SqlCommand cmdd = new SqlCommand(str, conn);
                cmdd.Parameters.AddWithValue("@PCid", GetPCid());

                DateTime Dat = Convert.ToDateTime(cmdd.ExecuteScalar());
                conn.Close();

                return Dat;
            }
        }
        /// <summary>
        /// Writes the encrypted expiry date on the first line and the encrypted machine id on the
        /// second, in isolated storage scoped to the current user and this assembly. An existing
        /// file is opened and overwritten from its start, and a missing one is created.
        /// </summary>
        public static void SetOffLicense(string datum, string pcid)
        {

            IsolatedStorageFile isoStore = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);

            if (isoStore.FileExists("cklicense.txt") )
            {
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream("cklicense.txt", FileMode.Open, isoStore))
                {

                    using (StreamWriter file = new StreamWriter(stream))
                    {
                        file.WriteLine(EncryptString(datum));
                        file.WriteLine(EncryptString(pcid));
                        file.Close();

                    }
                }

            }
            else
            {
                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream("cklicense.txt", FileMode.CreateNew, isoStore))
                {
                    using (StreamWriter file = new StreamWriter(stream))
                    {
                        file.WriteLine(EncryptString(datum));
                        file.WriteLine(EncryptString(pcid));
                        file.Close();

                    }
                }

            }
        }
        /// <summary>
        /// Valid only while the decrypted date is strictly after today and the stored id equals the
        /// current GetPCid. A date equal to today already fails. Decryption and date-parsing errors
        /// propagate to the caller.
        /// </summary>
        public static bool CheckOffLicense()
        {
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);

            if (isoStore.FileExists("cklicense.txt"))
            {
                List<string> lic = new List<string>();

                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream("cklicense.txt", FileMode.Open, isoStore))
                {

                    string path = stream.GetType().GetField("m_FullPath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(stream).ToString();

                    using (StreamReader file = new StreamReader(stream))
                    {
                        lic.Add(file.ReadLine());
                        lic.Add(file.ReadLine());
                    }
                }

                string datumS = DecryptString(lic[0]);
                string pcidS = DecryptString(lic[1]);

                // The date was written as yyyy-MM-dd, and Convert.ToDateTime parses it with the
                // current culture.
                DateTime datum = Convert.ToDateTime(datumS);
                DateTime today = DateTime.Today;
                bool date = datum > today;

                bool pcid = GetPCid() == pcidS;

                if (date && pcid)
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
        /// Same file reading as CheckOffLicense, but it requires the local date to equal the
        /// server's DatumOFF exactly. The file holds only a date at midnight, so a server value
        /// with a time part never matches. It needs the server, and a connection failure throws.
        /// </summary>
        public static bool CheckSyncOffLicense()
        {
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);

            if (isoStore.FileExists("cklicense.txt"))
            {
                List<string> lic = new List<string>();

                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream("cklicense.txt", FileMode.Open, isoStore))
                {

                    string path = stream.GetType().GetField("m_FullPath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(stream).ToString();

                    using (StreamReader file = new StreamReader(stream))
                    {
                        lic.Add(file.ReadLine());
                        lic.Add(file.ReadLine());
                    }
                }

                string datumS = DecryptString(lic[0]);
                string pcidS = DecryptString(lic[1]);

                DateTime datum = Convert.ToDateTime(datumS);
                DateTime sqldatum = DatumOFF();

                bool date = datum == sqldatum;

                bool pcid = GetPCid() == pcidS;

                if (date && pcid)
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
        /// Reports automatic time only when the W32Time Type value is exactly "NTP". A missing key
        /// leaves the default "xx" and gives false.
        /// </summary>
        public static bool CheckAutomaciTime()
        {
            RegistryKey wtime = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\W32Time\Parameters");
            string typeTime = "xx";
            if (wtime != null)
            {
                typeTime = wtime.GetValue("Type").ToString();
                wtime.Close();
            }

            try
            {
                if (typeTime == "NTP")
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch
            {
                return false;
            }
        }
    }
}
