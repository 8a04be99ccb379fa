using System;
using UnityEngine;
using utils;

namespace CmdNet
{
    /// <summary>
    /// A clan flag: the sprite of each layer (the frame's name ends with its number) and the colours of the background,
    /// the logo (with the emblem and the frame) and the pattern.
    /// </summary>
    [Serializable]
    public class ClanFlagModel
    {
        public string spriteMask;
        public string spriteBackground;
        public string spritePatern;
        public string spriteEmblem;
        public string spriteLogo;
        public string spriteFrame;
        public ClanFlagColor colorBackground;
        public ClanFlagColor colorLogo;
        public ClanFlagColor colorPatern;

        /// <summary>
        /// A new flag of random parts and colours from db/clanFlags.
        /// </summary>
        public static ClanFlagModel Get()
        {
            JSONNode db = ResStorage.GetJson("db/clanFlags");
            ClanFlagModel model = new ClanFlagModel();
            model.spriteMask = Pick(db, "masks");
            model.spriteBackground = Pick(db, "backgrounds");
            model.spritePatern = Pick(db, "paterns");
            model.spriteEmblem = Pick(db, "emblems");
            model.spriteLogo = Pick(db, "logos");
            model.spriteFrame = Pick(db, "frames");
            model.colorBackground = new ClanFlagColor { hex = Pick(db, "colors") };
            model.colorLogo = new ClanFlagColor { hex = Pick(db, "colors") };
            model.colorPatern = new ClanFlagColor { hex = Pick(db, "colors") };
            return model;
        }

        private static string Pick(JSONNode db, string key)
        {
            string[] items = db.GetStrArray(key, string.Empty);
            return items[UnityEngine.Random.Range(0, items.Length)];
        }
    }

    /// <summary>
    /// A flag colour as RRGGBB hex text.
    /// </summary>
    [Serializable]
    public class ClanFlagColor
    {
        public string hex;

        public Color32 Color
        {
            get
            {
                int rgb = Helper.ParseHex(hex, 0xffffff);
                return new Color32((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, 255);
            }
        }
    }
}
