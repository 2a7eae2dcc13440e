// Stand-in for the device's Java side: craftar.device.Item, Content, Rotation and Translation.
using System;
using System.Text.Json.Nodes;
using java.util;

namespace craftar.device
{
    /// <summary>An item of a stored collection; setPose and lost play the tracker.</summary>
    public class Item
    {
        internal String uuid, name, url, custom;
        bool ar, tracked;
        int width, height;
        ArrayList contents = new ArrayList();
        double[] rotation, translation;

        internal void load(JsonNode j)
        {
            uuid = (String)j["uuid"];
            name = (String)j["name"];
            url = (String)j["url"];
            custom = (String)j["custom"];
            ar = (bool?)j["ar"] ?? false;
            width = (int?)j["width"] ?? 0;
            height = (int?)j["height"] ?? 0;
            contents.Clear();
            foreach (JsonNode c in j["contents"]?.AsArray() ?? new JsonArray())
                contents.add(new Content { mBundleUrl = (String)c });
        }

        public bool isAR() { return ar; }

        public String getItemId() { return uuid; }

        public String getItemName() { return name; }

        public String getUrl() { return url; }

        public String getCustom() { return custom; }

        public ArrayList getContents() { return contents; }

        public int getReferenceWidth() { return width; }

        public int getReferenceHeight() { return height; }

        public Rotation getItemRotation() { return tracked ? new Rotation(rotation) : null; }

        public Translation getItemTranslation() { return tracked ? new Translation(translation) : null; }

        public bool isTracked() { return tracked; }

        /// <summary>Tracks every stored item of that uuid at the given pose.</summary>
        public static void setPose(String uuid, double[] rotationWXYZ, double[] translationXYZ)
        {
            foreach (OnDeviceCollection c in CollectionManager.collections) {
                Item item = c.getItem(uuid);
                if (item != null) {
                    item.rotation = rotationWXYZ;
                    item.translation = translationXYZ;
                    item.tracked = true;
                }
            }
        }

        public static void lost(String uuid)
        {
            foreach (OnDeviceCollection c in CollectionManager.collections) {
                Item item = c.getItem(uuid);
                if (item != null)
                    item.tracked = false;
            }
        }
    }

    public class Content
    {
        public String mBundleUrl;
    }

    public class Rotation
    {
        double[] v;

        public Rotation(double[] wxyz) { v = wxyz; }

        public double getW() { return v[0]; }

        public double getX() { return v[1]; }

        public double getY() { return v[2]; }

        public double getZ() { return v[3]; }
    }

    public class Translation
    {
        double[] v;

        public Translation(double[] xyz) { v = xyz; }

        public double getX() { return v[0]; }

        public double getY() { return v[1]; }

        public double getZ() { return v[2]; }
    }
}
