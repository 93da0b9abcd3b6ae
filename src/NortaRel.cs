/*
 * Runs as a Windows service that periodically sends a host name to a dynamic DNS update endpoint.
 * OnStart reads the user, password, host and an interval in minutes from an INI file into fields,
 * then starts a one-minute timer. The timer handler counts ticks, and once the count reaches the
 * interval it calls UpdateDDNS. UpdateDDNS sends an authenticated GET request and returns the
 * response body. OnStart must have loaded the fields before the first tick uses them.
 */
using System;
using System.ServiceProcess;
using System.Timers;
using BellelixDDNS;


namespace NortaRel
{
    public partial class NortaRel : ServiceBase
    {

        private string user;
        private string pass;
        private string host;
        private string intervalText;
        /// <summary>
        /// Number of minutes between updates. It stays 1 when the INI value is empty.
        /// </summary>
        private int interval = 1;
        /// <summary>
        /// Counts timer ticks since the last update and goes back to zero whenever an update is
        /// sent.
        /// </summary>
        private int minutesElapsed = 0;
        private Timer tm = new Timer();

        public NortaRel()
        {
            InitializeComponent();

        
        }

        protected override void OnStart(string[] args)
        {
            IniWR myini = new IniWR();
            myini.path = @"BellelixDDNS_setup.ini";

            user = myini.IniReadValue("CONF", "user");
            pass = myini.IniReadValue("CONF", "pass");
            host = myini.IniReadValue("CONF", "host");
            intervalText = myini.IniReadValue("CONF", "int");

            if (intervalText != "")
                interval = Convert.ToInt16(intervalText);

            // The timer fires once every 60000 ms (one minute), so interval is measured in
            // minutes.
            tm.Interval = 60000;
            tm.Elapsed += new ElapsedEventHandler(update);
            tm.Start();




        }

        protected override void OnStop()
        {
        }

  
        public static string UpdateDDNS(string Host, string UserID, string Password, string UserAgent)
        {
            System.DateTime now = System.DateTime.Now;

            // This default text is returned when the request throws or gives no response.
            string result = "Hiba: Hibás felhasználói adatok vagy a szerver nem elérhető!";
            System.Net.HttpWebRequest myRequest = null;
            System.Net.HttpWebResponse myResponse = null;
            // The time stamp parameter makes every request URL distinct.
            string url = "http://ddns-update.example:8080/nic/update?hostname=" + Host+"&time="+now.ToString("yyyyMMddHHmmss");


            try
            {
                myRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                myRequest.UserAgent = UserAgent;
                myRequest.Method = "GET";
                myRequest.Credentials = new System.Net.NetworkCredential(UserID, Password);
                myRequest.Headers.Add("Cache-control", "no-cache"); // Disallow cache
                myRequest.Headers.Add("Pragma", "no-cache");
                
                myResponse = (System.Net.HttpWebResponse)myRequest.GetResponse();
                if (myResponse != null)
                {
                    System.IO.Stream responseStream = myResponse.GetResponseStream();
                    System.IO.StreamReader reader = new System.IO.StreamReader(responseStream);
                    result = reader.ReadToEnd();
                    responseStream.Close();
                    reader.Close();
                    myRequest = null;
                    myResponse = null;
                    responseStream = null;
                    reader = null;
                }
            }
            catch (Exception)
            {
                // Any exception leaves result at its default value.
                if (myResponse != null) myResponse.Close();
            }
            return result;
        }
       

        private void update(object sender, ElapsedEventArgs e)
        {
            minutesElapsed++;
            // With int=5, ticks 1 to 4 only add to the count, and tick 5 resets it and sends an
            // update, so one update goes out every five minutes.
            if (minutesElapsed >= interval)
            {
                minutesElapsed = 0;

                // The returned response text is discarded.
                NortaRel.UpdateDDNS(host, user, pass, "NortaRel - DVR - 1.1");

            }
        
        }


    }

  
}
