/*
 * Calls, inside one method, something that each detector flags, so that validating its build gives
 * the findings the tests expect. The two File.ReadAllText calls share one line, which makes one
 * record with a count of two. Instantiate and Resources.Load also share one line, so their records
 * carry the same body.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Sample
{
    // An example script as users submit it: each line below calls what a detector flags.
    public class SampleScript
    {
        public string Run(string path)
        {
            string text = File.ReadAllText(path) + File.ReadAllText(path + ".bak");
            using (var stream = new FileStream(path + ".out", FileMode.Create))
                stream.Write(SHA256.HashData(Encoding.UTF8.GetBytes(text)));

            var method = typeof(SampleScript).GetMethod("Run");
            var client = new HttpClient();
            var machine = Environment.MachineName;
            var key = Microsoft.Win32.Registry.CurrentUser;
            var store = IsolatedStorageFile.GetUserStoreForAssembly();

            var enemy = UnityEngine.Object.Instantiate(Resources.Load("Enemy"));
            Application.CaptureScreenshot(machine + ".png");
            Cursor.visible = false;
            return method.Name + client.Timeout + key + enemy.name + store.Quota;
        }
    }
}
