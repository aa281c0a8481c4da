/*
 * Stand-in for the ID-card reader device. Scan reads the card from idcard.txt beside the exe, one
 * key=value a line: id, name, sex, nation, birth, address, and photo (an image file's path, relative
 * to the exe's folder or full). Without the file there is no card, and Scan says so.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace DaltaTix
{
    public static class IdcardAPI
    {
        public class IdcardInfo
        {
            public bool isSuccess;
            public string errorMsg;
            public string id;
            public string name;
            public string sex;
            public string nation;
            public string birth;
            public string address;
            public BitmapSource bitmap;
        }

        public static IdcardInfo Scan()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string file = Path.Combine(dir, "idcard.txt");
            if (!File.Exists(file))
                return new IdcardInfo { isSuccess = false, errorMsg = "No ID card on the reader (" + file + " not found)" };
            var card = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(file))
                if (line.Contains("="))
                    card[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            Func<string, string> get = key => card.TryGetValue(key, out string value) ? value : "";
            IdcardInfo info = new IdcardInfo
            {
                isSuccess = true, id = get("id"), name = get("name"), sex = get("sex"),
                nation = get("nation"), birth = get("birth"), address = get("address")
            };
            if (get("photo") != "")
                info.bitmap = new BitmapImage(new Uri(Path.Combine(dir, get("photo"))));
            return info;
        }
    }
}
