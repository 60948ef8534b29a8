/*
 * Decides whether the program may run by chaining static Activation checks and returning a bool. A
 * true result from Activation.checkSHA ends the check at once. Otherwise the path depends on
 * whether Activation.InternetCon reports a connection. With a connection, every branch returns
 * true, and Activation.setSHA is called when the server status is not "Running" or an online step
 * throws. Without one, only the offline checks can return false, each after a warning dialog.
 */
using System.Windows.Forms;

namespace DLL
{
    class Verify
    {
        public static bool TestLicense()
        {
            if (Activation.checkSHA())//если есть ФЛАЖОК ТО ВСЕ ОК
            {                
                return true;
            }
            else
            {
                if
                    (Activation.InternetCon()) //проверка интернет
                {
                    //internet OK                                    
                    if (Activation.FastServerCheck() == "Running")
                    {
                        
                        // Any exception from firstRun, CheckSyncOffLicense or SetOffLicense lands
                        // in the catch below and is handled like an unreachable server.
                        try
                        {
                            bool lastRun = Activation.firstRun();
                            // SetOffLicense runs only when CheckSyncOffLicense returns false;
                            // either way the result is true.
                            if (!Activation.CheckSyncOffLicense())
                            {
                                // The DatumOFF date is passed as text with a four-digit year,
                                // month and day joined by hyphens, together with the GetPCid
                                // value.
                                Activation.SetOffLicense(Activation.DatumOFF().ToString("yyyy-MM-dd"), Activation.GetPCid());
                                return true;
                            }

                            return true;
                        }
                        catch
                        {
                            Activation.setSHA();
                            return true;
                        }
                    }
                    else//сервер недоступен
                    {
                        
                        Activation.setSHA(); // STANDARD OFFline mode
                        return true;
                    }

                }
                else //OFFLINE VERIFICATION
                {
                        //в офлине будет проверка 
                        if (Activation.CheckAutomaciTime())
                        {
                            //время установлено как автомат можно тестировать
                            if (Activation.CheckOffLicense())//проверка офлайн лицензии
                            {
                                return true;//аллес ок
                            }
                            else
                            {
                                // Reached only after CheckAutomaciTime passed, so the offline
                                // licence itself was checked and rejected.
                                MessageBox.Show("Offline licence expired!!!", "Offline licence failed!",
                                                         MessageBoxButtons.OK,
                                                         MessageBoxIcon.Exclamation);
                                return false;
                            }
                        }
                        else
                        {
                            // CheckOffLicense is never called on this path, because
                            // CheckAutomaciTime returned false.
                            MessageBox.Show("For offline licence please setup in Windows time settins : Set time automatically (ON)!!!", "Offline licence failed!",
                                                         MessageBoxButtons.OK,
                                                         MessageBoxIcon.Exclamation);
                            return false;
                        }
                    
                }
                    
            }
            
        }
    }
}
