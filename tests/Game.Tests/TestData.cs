/*
 * Builds ScriptableObject assets for tests by reflection. Set writes named fields, Get reads a
 * private field, and Object makes a HexObject with a uid and a cell mask. UseDatabase installs a
 * HexDatabase holding such objects as the static instance.
 */
using System.Reflection;
using SOLNEVO;
using UnityEngine;

namespace Game.Tests;

// Sets serialized fields the way the editor does, for assets built in tests.
static class TestData
{
    public static T Set<T>(T target, params (string field, object value)[] fields)
    {
        foreach (var (name, value) in fields)
        {
            var type = target.GetType();
            FieldInfo field = null;
            // Walks from the runtime type up through its base classes, so inherited private fields
            // can be set; the nearest class declaring the name wins.
            while (field == null)
            {
                field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                type = type.BaseType;
            }

            field.SetValue(target, value);
        }

        return target;
    }

    /// <summary>
    /// Unlike Set, this searches only the runtime type itself and only non-public fields.
    /// </summary>
    public static T Get<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

    // Makes HexDatabase.Instance a database holding the given objects (and one tile, so it counts as valid).
    public static void UseDatabase(params HexObject[] objects)
    {
        var db = Set(ScriptableObject.CreateInstance<HexDatabase>(), ("_isValid", true));
        Get<Dictionary<ulong, HexTile>>(db, "_tilesDict")[1] = Set(ScriptableObject.CreateInstance<HexTile>(), ("_uid", 1ul));
        foreach (var obj in objects)
        {
            // The dictionary is keyed by Uid, so when two objects share a uid only the later one
            // stays.
            Get<Dictionary<ulong, HexObject>>(db, "_objectsDict")[obj.Uid] = obj;
        }

        // Writes the static singleton field directly, so later reads of HexDatabase.Instance
        // return this database until it is replaced again.
        typeof(HexDatabase).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, db);
    }

    /// <summary>
    /// Each cell maps its grid position to the mask cast to int; for example, (1, 0, m) stores
    /// Vector2Int(1, 0) to (int)m.
    /// </summary>
    public static HexObject Object(ulong uid, params (int x, int y, HexObjectMask mask)[] cells) =>
        Set(ScriptableObject.CreateInstance<HexObject>(), ("_uid", uid),
            ("_interaction", new MessageInteraction()),
            ("_interactionMask", cells.Select(c => new KeyValue<Vector2Int, int>(new Vector2Int(c.x, c.y), (int)c.mask)).ToArray()));
}
