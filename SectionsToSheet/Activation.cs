/*
 * Runs a per-machine licence check backed by the SQL Server table ActivationCK0 and by local
 * files. GetPCid builds a machine id from the processor id, a substituted disk or baseboard
 * serial, and the Revit user name, and most queries key their row on it. firstRun accepts an
 * activated row and bumps its counter, and otherwise opens Form1. TrialButt and
 * ActivationButt/ActivationUpdate write the row and mirror its expiry date into isolated storage
 * through SetOffLicense, which CheckOffLicense and CheckSyncOffLicense read back. The shared
 * connString is built once during type initialization, so the network probes in connString3 run on
 * the first use of the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Net.NetworkInformation;
using System.IO.IsolatedStorage;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Management;
using System.Security.AccessControl;//registry nastavenia
using System.Security.Principal;
using System.Reflection;
using Microsoft.Win32;
using System.Threading.Tasks;

namespace DLL
{
    /// <summary>
    /// All members are static and share only connString; nothing here sets or reads Activated.
    /// </summary>
    class Activation
    {
        //internet connection test

        static string connString = connString2();       



        /// <summary>
        /// Sends one ICMP echo with a 32-byte payload and a 1000 ms timeout. Any status other than
        /// Success yields false, and so does any exception, such as a host name that cannot be
        /// resolved.
        /// </summary>
        public static bool InternetCon()
        {
            try
            {
                
                Ping myPing = new Ping();
                String host = "license-server.example";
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
        /// Chooses between two fixed connection strings. The LAN address is used only when the ping
        /// succeeds and the public-IP echo service's reply contains the expected address, which
        /// means the PC sits on the server's own network. Every other outcome, including any
        /// exception from the download, returns the public address.
        /// </summary>
        public static string connString3()
        {
            try
            {
                if (InternetCon())
                {                  
                    // Contains is a substring test on the raw reply text, not an exact comparison.
                    bool ip = new System.Net.WebClient().DownloadString("http://icanhazip.com/").Contains("203.0.113.10");
                    if (ip)
                    {
                       return "SERVER = 192.168.1.14; DATABASE = RenteraData; USER ID = YOUR_DB_USER; PASSWORD = YOUR_DB_PASSWORD;";
                    }
                    else { return "SERVER = 203.0.113.10; DATABASE = RenteraData; USER ID = YOUR_DB_USER; PASSWORD = YOUR_DB_PASSWORD;"; }
                }
                else { return "SERVER = 203.0.113.10; DATABASE = RenteraData; USER ID = YOUR_DB_USER; PASSWORD = YOUR_DB_PASSWORD;"; }
            }
            catch { return "SERVER = 203.0.113.10; DATABASE = RenteraData; USER ID = YOUR_DB_USER; PASSWORD = YOUR_DB_PASSWORD;"; }
           
        }

        /// <summary>
        /// Starts from connString3's result and lets the RENTERA_SERVER environment variable
        /// replace only the data source, keeping the database and credentials. It also sets a
        /// 5-second connect timeout, so every later Open on an unreachable server fails within
        /// about that time.
        /// </summary>
        static string connString2()
        {
            SqlConnectionStringBuilder s = new SqlConnectionStringBuilder(connString3());
            if (Environment.GetEnvironmentVariable("RENTERA_SERVER") != null)
                s.DataSource = Environment.GetEnvironmentVariable("RENTERA_SERVER");
            s.ConnectTimeout = 5;  // change connection timeout
            return s.ToString();
        }
      


        static bool Activated { get; set; }

        /// <summary>
        /// Reads the server-side reference date from the row whose PCid column holds the marker
        /// "Date" rather than a machine id. Trial and full expiry dates are computed from it rather
        /// than from the local clock. When no such row exists, ExecuteScalar returns null, which
        /// Convert.ToDateTime turns into DateTime.MinValue.
        /// </summary>
        public static DateTime Datum()
        {
            using (SqlConnection sqlCon = new SqlConnection(connString))
            {
                string sqlQuery = @"SELECT AktualDate FROM ActivationCK0 WHERE PCid =@PCid";
                sqlCon.Open();

                SqlCommand sqlCommand = new SqlCommand(sqlQuery, sqlCon);
                sqlCommand.Parameters.AddWithValue("PCid", "Date");
                DateTime check = Convert.ToDateTime(sqlCommand.ExecuteScalar());

                sqlCon.Close();
                return check;
            }
        }

        /// <summary>
        /// Applies a fixed chain of character substitutions to a hardware serial. Each Replace
        /// works on the current text, so later steps act on the output of earlier ones and one
        /// character can be rewritten several times. The output must stay stable for a given input,
        /// because it becomes part of the machine id stored in the database and in the local
        /// licence file.
        /// </summary>
        static string ChangeString(string str)
        {
            string svar;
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

                // These ranged replacements touch only indexes 0–4. On text shorter than five
                // characters (including a null input, which StringBuilder treats as empty) they
                // throw, and the catch returns the fixed fallback instead.
                sb.Replace('3', 'L', 0, 5);
                sb.Replace('E', 'W', 0, 5);
                sb.Replace('A', 'N', 0, 5);
                sb.Replace('B', '6', 0, 5);
                sb.Replace('G', 'U', 0, 5);
                sb.Replace('S', 'Q', 0, 5);
                sb.Replace('R', '7', 0, 5);
                svar = sb.ToString();
            }
            catch { svar = "56AW1-6GGC1-65LPM-1LA2D-3D2Q8"; }
           
            return svar;
        }


        /// <summary>
        /// Returns the substituted serial of the first disk drive whose SerialNumber can be read.
        /// When that property is null, ToString throws, the empty catch swallows it and the loop
        /// tries the next drive. With no readable disk serial it falls back to MotherboardID.
        /// </summary>
        public static string HDDmixSerial()
        {
            string reader = "";

            // Create ManagementClass object and get HDD Serial No
            ManagementClass managClass = new ManagementClass("Win32_DiskDrive");
            ManagementObjectCollection managCollec = managClass.GetInstances();

            foreach (ManagementObject managObj in managCollec)
            {
                if (reader == "")
                {
                    try
                    {
                        string sd = managObj["SerialNumber"].ToString();

                        reader = ChangeString(sd);

                        return reader;
                    }
                    catch
                    { }
                }
            }
            return MotherboardID();
        }


        /// <summary>
        /// Keeps the substituted serial of the last baseboard WMI reports, and returns an empty
        /// string when there is none. A null SerialNumber reaches ChangeString, which then returns
        /// its fixed fallback.
        /// </summary>
        public static string MotherboardID()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
            ManagementObjectCollection managCollec = searcher.Get();
            string id = "";
            string sid = "";

            foreach (ManagementObject managObj in managCollec)
            {
                id = (string)managObj["SerialNumber"];
                sid = ChangeString(id);
            }
            return sid;
        }



        /// <summary>
        /// Concatenates the first processor's ProcessorId, HDDmixSerial and
        /// ThisApplication.LogName. Execute sets LogName from the Revit user name, so the same PC
        /// gets a different id for each Revit user. Every call queries WMI again, and the database
        /// methods below call it several times each.
        /// </summary>
        public static string GetPCid()
        {
            ManagementObjectSearcher managment = new ManagementObjectSearcher("Select ProcessorId From Win32_processor");         
            ManagementObjectCollection collection = managment.Get();
            string id = "";
            foreach (ManagementObject mo in collection)
            {
                // A null ProcessorId makes ToString throw, so GetPCid fails rather than returning
                // a partial id.
                id = mo["ProcessorId"].ToString();
                break;
            }
            
            return id+HDDmixSerial()+myModule.ThisApplication.LogName;
        }



        /// <summary>
        /// Fills passwordLength characters from the 66-character allowedChars. Each character comes
        /// from a fresh 32-bit value of the cryptographic RNG taken modulo the alphabet length.
        /// Once any digit has appeared, check stays true and the do-loop ends after that pass, so a
        /// 12-character password from TrialButt contains at least one digit.
        /// </summary>
        static string CreateRandomPassword(int passwordLength)
        {

            string allowedChars = "abcdefghijkmnopqrstuvwxyzABCDEFGHJKLMNOPQRSTUVWXYZ0123456789!@$?_-";
            char[] chars = new char[passwordLength];
            bool check = false;

            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                do
                {
                    for (int i = 0; i < passwordLength; i++)
                    {
                        rng.GetBytes(buffer);
                        chars[i] = allowedChars[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)allowedChars.Length)];
                        if (Char.IsDigit(chars[i]))
                            check = true;
                    }
                }
                while (check == false);
            }

            return new string(chars);
        }




        /// <summary>
        /// Returns true only when a row with this machine id exists and its Activated column is 1;
        /// in that case it also raises Counter by one. Otherwise it shows Form1 modally and returns
        /// false. Any exception, including an unreachable server, returns false without showing the
        /// form.
        /// </summary>
        public static bool firstRun()
        {
            try
            {
                using (SqlConnection sqlCon = new SqlConnection(connString))
                {
                    sqlCon.Open();

                    SqlCommand sqlCmd = new SqlCommand("SELECT PCid FROM ActivationCK0 WHERE PCid =@PCid", sqlCon);
                    sqlCmd.Parameters.AddWithValue("@PCid", GetPCid());
                    string check = Convert.ToString(sqlCmd.ExecuteScalar());

                    SqlCommand sqlCmd2 = new SqlCommand("SELECT Activated FROM ActivationCK0 WHERE PCid =@PCid", sqlCon);
                    sqlCmd2.Parameters.AddWithValue("@PCid", GetPCid());
                    int check1 = Convert.ToInt32(sqlCmd2.ExecuteScalar());

                    sqlCon.Close();


                    // A missing row makes check an empty string and check1 zero, because Convert
                    // turns the null scalar into "" and 0.
                    if (check == GetPCid() && check1 == 1)
                    {
                        // The connection was closed after the first two queries, so it has to be
                        // reopened before the counter is read and written back.
                        sqlCon.Open();
                        SqlCommand sqlCmd3 = new SqlCommand("SELECT Counter FROM ActivationCK0 WHERE PCid =@PCid", sqlCon);
                        sqlCmd3.Parameters.AddWithValue("@PCid", GetPCid());
                        int count = Convert.ToInt32(sqlCmd3.ExecuteScalar());

                        int count2 = count + 1;
                        string query = "UPDATE ActivationCK0 SET Counter=@Counter WHERE PCid =@PCid";

                        SqlCommand sqlCmd4 = new SqlCommand(query, sqlCon);
                        sqlCmd4.Parameters.AddWithValue("@PCid", GetPCid());
                        sqlCmd4.Parameters.AddWithValue("@Counter", count2);
                        sqlCmd4.ExecuteNonQuery();
                        sqlCon.Close();

                        return true;
                    }
                    else
                    {
                        Form1 form = new Form1();
                        form.ShowDialog();
                        return false;
                    }
                }
            }
            catch { return false; }
        }


        /// <summary>
        /// True only when the Trial column of this machine's row is 1. A missing row gives a null
        /// scalar, which converts to 0 and so to false. Connection and query errors are not caught
        /// and reach the caller.
        /// </summary>
        public static bool isTrial()

        {
            using (SqlConnection sqlCon = new SqlConnection(connString))
            {
                sqlCon.Open();

                SqlCommand sqlCmd = new SqlCommand("SELECT Trial FROM ActivationCK0 WHERE PCid =@PCid", sqlCon);
                sqlCmd.Parameters.AddWithValue("@PCid", GetPCid());
                int check = Convert.ToInt32(sqlCmd.ExecuteScalar());
                sqlCon.Close();

                if (check == 1)
                {
                    return true;
                }
                else

                {
                    return false;
                }
            }
        }

        //insert trial key into table
        public static bool TrialButt()
        {
            // Inserts a trial row that starts on the server reference date from Datum, expires 30
            // days later and carries a 12-character random password and Counter 1. For a reference
            // day D it stores DatumOFF D+30. SetOffLicense runs before ExecuteNonQuery, so the
            // local file is written even if the insert then throws. Exceptions are not caught.
            using (SqlConnection sqlCon = new SqlConnection(connString))
            {
                // VALUES without a column list depends on the table's column order matching these
                // nine parameters.
                string query3 = "INSERT INTO ActivationCK0 values (@Login,@MotherBoard,@PCid,@DatumON,@DatumOFF,@Trial,@Fulll,@Password,@Counter)";
                sqlCon.Open();

                SqlCommand sqlCmd = new SqlCommand(query3, sqlCon);
                sqlCmd.Parameters.AddWithValue("@Login", myModule.ThisApplication.LogName);
                sqlCmd.Parameters.AddWithValue("@MotherBoard", HDDmixSerial());
                sqlCmd.Parameters.AddWithValue("@PCid", GetPCid());
                sqlCmd.Parameters.AddWithValue("@DatumON", Datum().ToString("yyyy-MM-dd"));
                sqlCmd.Parameters.AddWithValue("@DatumOFF", Datum().AddDays(30).ToString("yyyy-MM-dd"));
                sqlCmd.Parameters.AddWithValue("@Trial", true);
                sqlCmd.Parameters.AddWithValue("@Fulll", false);
                sqlCmd.Parameters.AddWithValue("@Password", CreateRandomPassword(12));
                sqlCmd.Parameters.AddWithValue("@Counter", 1);
                SetOffLicense(Datum().AddDays(30).ToString("yyyy-MM-dd"), GetPCid());
                sqlCmd.ExecuteNonQuery();

                sqlCon.Close();
                MessageBox.Show("Your Trial version is now activated (30 days) !!!", "Trial activation", MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return true;
            }
        }


        /// <summary>
        /// Activates this machine when pass equals the Password in its row and the row's PCid
        /// matches. A row already marked Fulll = 1 is refused with a contact message. Otherwise
        /// ActivationUpdate extends the licence. With no row, the stored password and PCid both
        /// read as empty, so the id comparison fails and "Wrong Password" is shown even for an
        /// empty pass.
        /// </summary>
        public static bool ActivationButt(string pass)
        {

            using (SqlConnection sqlCon = new SqlConnection(connString))
            {
                sqlCon.Open();

                SqlCommand sqlCmd = new SqlCommand("SELECT Password FROM ActivationCK0 WHERE PCid =@PCid", sqlCon);
                sqlCmd.Parameters.AddWithValue("@PCid", GetPCid());
                string check2 = Convert.ToString(sqlCmd.ExecuteScalar());

                SqlCommand sqlCmd1 = new SqlCommand("SELECT PCid FROM ActivationCK0 WHERE PCid =@PCid", sqlCon);
                sqlCmd1.Parameters.AddWithValue("@PCid", GetPCid());
                string check3 = Convert.ToString(sqlCmd1.ExecuteScalar());

                SqlCommand sqlCmd3 = new SqlCommand("SELECT Fulll FROM ActivationCK0 WHERE PCid =@PCid", sqlCon);
                sqlCmd3.Parameters.AddWithValue("@PCid", GetPCid());
                int check4 = Convert.ToInt32(sqlCmd3.ExecuteScalar());
                sqlCon.Close();

                if (pass == check2 && check3 == GetPCid())
                {
                    if (check4 == 1)
                    {
                        MessageBox.Show("Contact info@license-server.example for licence extension", "Activation Failed", MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                        return false;
                    }

                    ActivationUpdate();

                    return true;
                }

                else
                {

                    MessageBox.Show("Wrong Password !!!", "Activation Failed", MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                    return false;
                }
            }
        }


        // update DateOff during activation
        public static bool ActivationUpdate()
        {
            // Sets Fulll to true and DatumOFF to one year after the server reference date.
            // SetOffLicense writes the same date locally before the UPDATE runs. It returns true
            // whenever nothing throws, even if no row matched.
            using (SqlConnection sqlCon = new SqlConnection(connString))
            {
                string query = "UPDATE ActivationCK0 SET DatumOFF=@DatumOFF, Fulll=@Fulll WHERE PCid =@PCid";
                sqlCon.Open();
                SqlCommand sqlCmd = new SqlCommand(query, sqlCon);

                sqlCmd.Parameters.AddWithValue("@PCid", GetPCid());
                sqlCmd.Parameters.AddWithValue("@DatumOFF", Datum().AddYears(1).ToString("yyyy-MM-dd"));
                sqlCmd.Parameters.AddWithValue("@Fulll", true);
                SetOffLicense(Datum().AddYears(1).ToString("yyyy-MM-dd"), GetPCid());
                sqlCmd.ExecuteNonQuery();


                sqlCon.Close();
                return true;
            }
        }

        //check remaining days
        public static string ExpireDays()
        {
            // Returns this machine's Days column as text. A missing row yields "0", and any
            // failure, such as an unreachable server, yields "N/A".
            try
            {
                using (SqlConnection sqlCon = new SqlConnection(connString))
                {
                    sqlCon.Open();

                    SqlCommand sqlCmd = new SqlCommand("SELECT Days FROM ActivationCK0 WHERE PCid =@PCid", sqlCon);
                    sqlCmd.Parameters.AddWithValue("@PCid", GetPCid());
                    int check = Convert.ToInt32(sqlCmd.ExecuteScalar());

                    sqlCon.Close();
                    return check.ToString();
                }
            }
            catch { return "N/A"; }
        }

        //check connection and display status for Form1

        public static string ServerCheck()
        {
            // Reports "Running" once Open succeeds, and "Offline" when Open throws within the
            // 5-second connect timeout from connString2.
            try
            {
                using (SqlConnection sqlCon = new SqlConnection(connString))
                {
                    sqlCon.Open();

                    if (sqlCon.State.ToString() == "Open")
                    {
                        return ("Running");
                    }
                    else
                    {
                        return ("N/A");
                    }
                }
            }
            catch { return ("Offline"); }
        }

        /// <summary>
        /// Runs ServerCheck on a pool thread and waits at most 4 seconds. After that it answers
        /// "Offline" while the check keeps running in the background until its own timeout expires.
        /// </summary>
        public static string FastServerCheck()
        {
            var task = Task.Run(() => ServerCheck());
            if (task.Wait(TimeSpan.FromSeconds(4)))
            {
                return task.Result;
            }
            else { return "Offline"; }
        }
        

        /// <summary>
        /// Hashes the UTF-8 bytes of value with SHA-256 and returns 64 lowercase hex characters,
        /// two per byte from the "x2" format.
        /// </summary>
        public static string sha256_hash(string value)
        {
            StringBuilder Sb = new StringBuilder();

            using (SHA256 hash = SHA256Managed.Create())
            {
                Encoding enc = Encoding.UTF8;
                Byte[] result = hash.ComputeHash(enc.GetBytes(value));
                {
                    foreach (Byte b in result)
                        Sb.Append(b.ToString("x2"));
                }

            }

            return Sb.ToString();
        }

   


    /// <summary>
    /// Writes to ckntemp.txt in the roaming AppData folder the hash of today's short date ("d",
    /// formatted in the current culture) joined with the machine id. The file is rewritten only
    /// when its first line differs. An existing but empty file makes line[0] throw.
    /// </summary>
    public static void setSHA()
    {
          
            DateTime d = DateTime.Now;
           string datum = d.ToString("d");
           string pcid = GetPCid();
           string sha = sha256_hash(datum + pcid);

           string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + "\\ckntemp.txt";

           if (File.Exists(path))
           {
               List<string> line = File.ReadAllLines(path).ToList();
               string line0 = line[0];
               if (line0 == sha)
               {
               }
               else
               {
                   TextWriter writer = new StreamWriter(path, false);
                   writer.WriteLine(sha);
                   writer.Close();
               }
           }
           else
           {

               TextWriter writer = new StreamWriter(path, false);
               writer.WriteLine(sha);
               writer.Close();
           }
    }

    /// <summary>
    /// Recomputes setSHA's hash, so a stored line matches only on the same day, culture and machine
    /// id. One fixed literal first line is accepted regardless of date. A missing file gives false,
    /// and an empty file throws.
    /// </summary>
    public static bool checkSHA()
    {
           
            DateTime d = DateTime.Now;
            string datum = d.ToString("d");
            string pcid = GetPCid();
            string sha = sha256_hash(datum + pcid);

            string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString() + "\\ckntemp.txt";

            if (File.Exists(path))
            {
                List<string> line = File.ReadAllLines(path).ToList();
                string line0 = line[0];
                if (line0 == "01.01.1990 Jan Novotny" || line0 == sha)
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
    /// Encrypts with AES using the Aes defaults (CBC mode with PKCS7 padding) and returns Base64.
    /// The key is the UTF-8 bytes of a fixed string, which must encode to 16, 24 or 32 bytes or
    /// setting Key throws. The IV is a new 16-byte array. DecryptString must use the same key and
    /// IV.
    /// </summary>
    public static string EncryptString(string plainText)
    {
        byte[] IV = new byte[16];
        byte[] encrypted;

        using (Aes aes = Aes.Create())
        {
            aes.Key = Encoding.UTF8.GetBytes("YOUR-32-CHARACTER-AES-KEY-HERE!!");
            aes.IV = IV;

            ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);

            using (MemoryStream msEncrypt = new MemoryStream())
            {
                using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                    {
                        swEncrypt.Write(plainText);
                    }
                    // The array is read only after the StreamWriter is disposed, because disposing
                    // it closes the CryptoStream, which writes the final padded block into
                    // msEncrypt.
                    encrypted = msEncrypt.ToArray();
                }

            }

        }
        // Return the encrypted bytes
        return Convert.ToBase64String(encrypted);
    }

    /// <summary>
    /// Reverses EncryptString with the same key and IV. Input that is not Base64 throws
    /// FormatException. Altered ciphertext generally fails the padding check with a
    /// CryptographicException.
    /// </summary>
    public static string DecryptString(string cipherText)
    {
        byte[] IV = new byte[16];
        byte[] cipherArray = Convert.FromBase64String(cipherText);

        using (Aes aes = Aes.Create())
        {
            aes.Key = Encoding.UTF8.GetBytes("YOUR-32-CHARACTER-AES-KEY-HERE!!");
            aes.IV = IV;

            ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

            using (MemoryStream msDecrypt = new MemoryStream(cipherArray))
            {
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                    {
                        return srDecrypt.ReadToEnd();
                    }
                }
            }
        }

    }

        /// <summary>
        /// Reads this machine's expiry date from the server. A missing row yields
        /// DateTime.MinValue.
        /// </summary>
        public static DateTime DatumOFF()
        {
            using (SqlConnection sqlCon = new SqlConnection(connString))
            {
                string sqlQuery = @"SELECT DatumOFF FROM ActivationCK0 WHERE PCid =@PCid";
                sqlCon.Open();
               
                SqlCommand sqlCommand = new SqlCommand(sqlQuery, sqlCon);
                sqlCommand.Parameters.AddWithValue("@PCid", GetPCid());
                DateTime check = Convert.ToDateTime(sqlCommand.ExecuteScalar());
              
                sqlCon.Close();
                return check;
            }
        }

        /// <summary>
        /// Writes two lines to cklicense.txt in user-and-assembly isolated storage: the encrypted
        /// expiry date, then the encrypted machine id. Both readers expect this order. An existing
        /// file is opened with FileMode.Open, which overwrites from the start without truncating,
        /// and the readers take only the first two lines.
        /// </summary>
        public static void SetOffLicense(string datum, string pcid)

        {
            IsolatedStorageFile storage = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
            if (storage.FileExists("cklicense.txt"))
            {
                using (var stream = new IsolatedStorageFileStream("cklicense.txt", FileMode.Open, storage))
                {

                using (StreamWriter writer = new StreamWriter(stream))
                {
                    
                    writer.WriteLine(EncryptString(datum));
                     writer.WriteLine(EncryptString(pcid));
                     writer.Close();
                    
                }

                }

            }
            else
            {

                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream("cklicense.txt", FileMode.CreateNew, storage))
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
        /// Works offline. It decrypts the stored date and id and returns true only when the date is
        /// strictly after today on the local clock and the id equals the current GetPCid. A missing
        /// file gives false. Content that cannot be decrypted or parsed throws.
        /// </summary>
        public static bool CheckOffLicense()
        {
            IsolatedStorageFile storage = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
            if (storage.FileExists("cklicense.txt"))
            {
                List<string> items = new List<string>();
                
                using (var stream = new IsolatedStorageFileStream("cklicense.txt", FileMode.Open, storage))
                {
                    string dir = stream.GetType().GetField("m_FullPath", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(stream).ToString();

                    using (StreamReader reader = new StreamReader(stream))
                {
                   items.Add(reader.ReadLine());
                   items.Add(reader.ReadLine());

                }

             }

                string datum = DecryptString(items[0]);
                string pcid = DecryptString(items[1]);

                DateTime dtParsed = Convert.ToDateTime(datum);

                DateTime now = DateTime.Today;
                // For a stored date of D+30, a check on day D+29 gives true and on D+30 gives
                // false, because the expiry day itself already fails the test.
                bool isYourDateGreater = dtParsed > now;

                bool picheck = (GetPCid()) == pcid;
                if (isYourDateGreater & picheck)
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
        /// Confirms that the local file agrees with the server: true only when the decrypted date
        /// equals DatumOFF() exactly and the stored id matches. It needs a working database
        /// connection, unlike CheckOffLicense.
        /// </summary>
        public static bool CheckSyncOffLicense()
        {
            IsolatedStorageFile storage = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null);
            if (storage.FileExists("cklicense.txt"))
            {
                List<string> items = new List<string>();
               
                using (var stream = new IsolatedStorageFileStream("cklicense.txt", FileMode.Open, storage))
                {
                    string dir = stream.GetType().GetField("m_FullPath", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(stream).ToString();

                    using (StreamReader reader = new StreamReader(stream))
                {

                   items.Add(reader.ReadLine());
                    items.Add(reader.ReadLine());

                }

                }
                string datum = DecryptString(items[0]);
                string pcid = DecryptString(items[1]);

               

                // The local value comes from a yyyy-MM-dd string and so has no time of day; a
                // server value carrying a time would not compare equal.
                DateTime dtParsed = Convert.ToDateTime(datum);

                DateTime datumOFF = DatumOFF();
                // Despite its name, isYourDateGreater holds an equality test here.
                bool isYourDateGreater =  dtParsed == datumOFF;

                bool picheck = (GetPCid()) == pcid;
                if (isYourDateGreater & picheck)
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
        /// True only when the Windows Time service's Type value under HKLM is exactly "NTP",
        /// meaning the clock syncs from a configured network time source. A missing key leaves "xx"
        /// and gives false. A missing Type value makes ToString throw before the try, so that
        /// exception reaches the caller.
        /// </summary>
        public static bool CheckAutomaciTime()
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\W32Time\Parameters");
            string type = "xx";

            if (rk != null)
            {
                type = rk.GetValue("Type").ToString();
                rk.Close();
            }

            try
            {
                if (type == "NTP")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            { return false; }
        }
    }
}
