/*
 * Serialize writes id, name and an empty gamestatus dictionary, while Deserialize reads back only
 * id and name.
 */
using System.Collections.Generic;

// A user's account data as a dictionary (ids, name, game status).
public class User
{
    public string Id { get; set; }
    public string Name { get; set; }

    public virtual Dictionary<string, object> Serialize()
    {
        var data = new Dictionary<string, object>();
        data["id"] = Id;
        data["name"] = Name;
        data["gamestatus"] = new Dictionary<string, object>();
        return data;
    }

    public virtual void Deserialize(Dictionary<string, object> data)
    {
        object value;
        // A missing key or a value that is not a string gives null.
        Id = data.TryGetValue("id", out value) ? value as string : null;
        Name = data.TryGetValue("name", out value) ? value as string : null;
    }
}
