/*
 * Reads shop offers, order templates, order filters, customers and player icons from JSON.
 * DbOffers also answers two questions at run time against DataStorage: its premium cost, and
 * whether the current user meets its level, hearts and resource requirements. A customer holds one
 * DbOrderFilter per entry of its orders array.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DbOffers
{
    public string Id;
    public string SetId;
    public string Sku;
    public float Discount = 0f;
    public DbLocalized Localized;
    public DbGraphics Graphics;
    public int Duration = 0;
    public int Cooldown = 0;
    public int Weight = 0;
    public bool Popup = false;
    public int ReqLevel = 0;
    /// <summary>
    /// Stays 99 unless the requirements give a nonzero hearts value.
    /// </summary>
    public int ReqHearts = 99;
    public List<DbRes> Resources = new List<DbRes>();
    public List<DbRes> ReqResources = new List<DbRes>();

    public void Load(utils.JSONNode node)
    {
        Id = node.GetKey("humanReadableId", string.Empty);
        SetId = node.GetKey("setId", string.Empty);
        Sku = node.GetKey("sku", string.Empty);
        Discount = node.GetFloat("discount", 0.0f);
        Localized.Load(node.GetNode("localizationKeys"), true);
        Graphics.Load(node.GetNode("graphics"));
        Duration = node.GetInt("duration", 0);
        Cooldown = node.GetInt("cooldown", 0);
        Weight = node.GetInt("weight", 0);
        Popup = node.GetBool("popUp", false);

        var res = node.GetArray("resources");
        DbRes.AddInList(res, Resources);

        var rec = node.GetNode("requirements");
        ReqLevel = rec.GetInt("level",0);
        DbRes.AddInList(rec.GetArray("resources"), ReqResources);

        // A hearts value of 0 is treated as absent, so it keeps the default of 99.
        if(rec.GetInt("hearts", 0) != 0)
            ReqHearts = rec.GetInt("hearts", 0);
    }

    public int Cost
    {
        get
        {
            // An offer with a Sku costs 0 here.
            if (!string.IsNullOrEmpty(Sku))
                return 0;
            int count = 0;
            // Sums premium price times quantity: prices 10 and 5 with quantities 3 and 2 give 40.
            // Resources whose CostPrem is null add nothing.
            for (int i = 0; i < Resources.Count; i++)
                if (DataStorage.Resources[Resources[i].Id].Trade.CostPrem != null)
                    count += DataStorage.Resources[Resources[i].Id].Trade.CostPrem.Val * Resources[i].Val;

            // The sum is scaled by Discount, so 40 at 0.5 gives 20, and with the default Discount
            // of 0 the cost is 0. RoundToInt rounds halves to even, so 2.5 becomes 2.
            return Mathf.RoundToInt(count*Discount);
        }
    }

    public bool IsAvailable
    {
        get
        {
            if (ReqLevel > DataStorage.User.Level)
                return false;
            // The offer is hidden once the user has more hearts than ReqHearts.
            if (DataStorage.User.Hearts > ReqHearts)
                return false;

            bool flag = true;
            foreach (var res in ReqResources)
            {
                // A required resource the user does not hold never blocks the offer.
                var local = DataStorage.User.Storage.FirstOrDefault(x => x.Id == res.Id);
                // Blocks only when the user holds more than the required amount: required 5 with 7
                // held fails, while 5 held passes.
                if (local != null&&res.Val < local.Val)
                    return false;
            }

            return flag;
        }
    }
}



internal class DbOrder
{
    public List<string> Lables;
    public string Values;
    public int NeedLevel;
    public int MaxLevel;
    public float filterWeight = 0;

    public void Load(utils.JSONNode data)
    {
        // A missing key yields one empty label rather than an empty list.
        Lables = data.GetKey("lables", string.Empty).Split(',').ToList();
        Values = data.GetKey("values", string.Empty);
        filterWeight = data.GetFloat("filterWeight", 0.0f);
        // Falls back to the singular "value" key when "values" is empty or missing.
        if (string.IsNullOrEmpty(Values))
            Values = data.GetKey("value", string.Empty);
        NeedLevel = data.GetInt("needLevel", 0);
        MaxLevel = data.GetInt("maxLevel", 0);
    }
}

public class DbOrderFilter
{
    public float filterWeight = 0.0f;
    public int Weight = 0;
    public List<string> Lables;
    public int NeedLevel = 0;
    public int MaxLevel = 0;

    public void Load(utils.JSONNode data)
    {
        Weight = data.GetInt("weight", 0);
        Lables = data.GetKey("forLables", string.Empty).Split(',').ToList();
        NeedLevel = data.GetInt("needLevel", 0);
        MaxLevel = data.GetInt("maxLevel", 0);
    }
}



public class DbCustomer
{
    public string Id;
    public string Name;
    public string Icon;
    public int Weight;

    public List<DbOrderFilter> Filters = new List<DbOrderFilter>();

    public void Load(utils.JSONNode data)
    {
        Id = data.GetKey("id", string.Empty);
        Name = data.GetKey("name", string.Empty);
        Icon = data.GetKey("icon", string.Empty);
        Weight = data.GetInt("weight", 0);

        var jFilters = data.GetArray("orders");

        // Each entry of the orders array becomes a filter, in array order.
        for (int i = 0; i < jFilters.Count; i++)
        {
            DbOrderFilter temp = new DbOrderFilter();
            temp.Load(jFilters[i]);
            Filters.Add(temp);
        }
    }
}



public class DbPlayerIcon
{
    public string Id;
    public string IconImage;
    public bool Unlock;
    public DbPrice Price;
    public DbRequirement Requirements = new DbRequirement();

    public void Load(utils.JSONNode node)
    {
        Id = node.GetKey("id", string.Empty);
        // Falls back to the icon0 image when no image key is given.
        IconImage = node.GetKey("image", "icon0");

        var str_price = node.GetKey("price", string.Empty);

        // With no price string, Price stays null.
        if (!string.IsNullOrEmpty(str_price))
            Price = new DbPrice(str_price);

        var jLevel = node.GetInt("requiredLevel", 0);
        Requirements.Level = jLevel;
    }
}
