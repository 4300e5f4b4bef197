// Stands in for Firebase Cloud Messaging: the push token is made once per installation and kept in the app data
// folder, as the Firebase installation keeps it.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Firebase.Messaging
{
    public class FirebaseMessaging
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        public Task<string> GetToken()
        {
            var path = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "firebase-token");
            if (!File.Exists(path))
            {
                File.WriteAllText(path, Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32)));
            }
            return Task.FromResult(File.ReadAllText(path));
        }
    }
}
