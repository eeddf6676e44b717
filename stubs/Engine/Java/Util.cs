// Stand-in for the Java runtime's java.util types, as this library and the engine stand-in call them.
using System.Collections.Generic;
using System.Globalization;

namespace java.util
{
    public partial interface Iterator
    {
        bool hasNext();
        object next();
        void remove();
    }

    public partial interface Collection
    {
        int size();
        bool isEmpty();
        Iterator iterator();
    }

    public partial interface Set : Collection { }

    public partial interface List : Collection
    {
        object get(int index);
        bool add(object o);
    }

    /// <summary>A growable list over a .NET List.</summary>
    public partial class ArrayList : List
    {
        private readonly System.Collections.Generic.List<object> items = new System.Collections.Generic.List<object>();
        public ArrayList() { }
        public ArrayList(System.Collections.IEnumerable items) { foreach (var o in items) this.items.Add(o); }
        public int size() => items.Count;
        public bool isEmpty() => items.Count == 0;
        public object get(int index) => items[index];
        public bool add(object o) { items.Add(o); return true; }
        public Iterator iterator() => new ArrayIterator(items);

        private sealed class ArrayIterator : Iterator
        {
            private readonly System.Collections.Generic.List<object> items;
            private int pos;
            public ArrayIterator(System.Collections.Generic.List<object> items) { this.items = items; }
            public bool hasNext() => pos < items.Count;
            public object next() => items[pos++];
            /// <summary>
            /// Java throws IllegalStateException when remove does not follow a call to next, but
            /// this stub removes at the previous position without that check.
            /// </summary>
            public void remove() => items.RemoveAt(--pos);
        }
    }

    public partial interface Map
    {
        object put(object key, object value);
        object get(object key);
        bool containsKey(object key);
        object remove(object key);
        int size();
        bool isEmpty();
        void clear();
        Set keySet();
        Set entrySet();
        Collection values();

        public partial interface Entry
        {
            object getKey();
            object getValue();
            object setValue(object value);
        }
    }

    /// <summary>A map that keeps its entries in insertion order; keys compare by Equals/GetHashCode as in Java.</summary>
    public partial class HashMap : Map
    {
        private readonly Dictionary<object, MapEntry> index = new Dictionary<object, MapEntry>();
        private readonly List<MapEntry> order = new List<MapEntry>();

        public HashMap() { }

        public HashMap(Map copy)
        {
            for (var it = copy.entrySet().iterator(); it.hasNext();)
            {
                var e = (Map.Entry)it.next();
                put(e.getKey(), e.getValue());
            }
        }

        public virtual object put(object key, object value)
        {
            // Unlike Java's HashMap, a null key is not accepted, because the Dictionary lookup
            // throws ArgumentNullException.
            if (index.TryGetValue(key, out var e))
                return e.setValue(value);
            e = new MapEntry(key, value);
            index.Add(key, e);
            order.Add(e);
            return null;
        }

        public virtual object get(object key) => key != null && index.TryGetValue(key, out var e) ? e.getValue() : null;

        public virtual bool containsKey(object key) => key != null && index.ContainsKey(key);

        public virtual object remove(object key)
        {
            if (key == null || !index.TryGetValue(key, out var e))
                return null;
            index.Remove(key);
            order.Remove(e);
            return e.getValue();
        }

        public virtual int size() => order.Count;
        public virtual bool isEmpty() => order.Count == 0;

        public virtual void clear()
        {
            index.Clear();
            order.Clear();
        }

        /// <summary>
        /// Java's key, entry and value views stay live and reflect later puts and removals, but
        /// these copies do not.
        /// </summary>
        public virtual Set keySet() => new ListView(this, order.ConvertAll(e => e.getKey()), true);
        public virtual Set entrySet() => new ListView(this, order.ConvertAll(e => (object)e), false);
        public virtual Collection values() => new ListView(null, order.ConvertAll(e => e.getValue()), false);

        /// <summary>
        /// A null key or value prints as an empty string here, where Java prints null.
        /// </summary>
        public override string ToString() =>
            "{" + string.Join(", ", order.ConvertAll(e => e.getKey() + "=" + e.getValue())) + "}";

        private sealed class MapEntry : Map.Entry
        {
            private readonly object key;
            private object value;
            public MapEntry(object key, object value) { this.key = key; this.value = value; }
            public object getKey() => key;
            public object getValue() => value;
            public object setValue(object v) { var old = value; value = v; return old; }
        }

        /// <summary>A snapshot of keys, entries or values; remove() through its iterator removes from the map.</summary>
        private sealed class ListView : Set
        {
            private readonly HashMap owner;
            private readonly List<object> items;
            private readonly bool keys;
            public ListView(HashMap owner, List<object> items, bool keys) { this.owner = owner; this.items = items; this.keys = keys; }
            public int size() => items.Count;
            public bool isEmpty() => items.Count == 0;
            public Iterator iterator() => new ListIterator(this);

            private sealed class ListIterator : Iterator
            {
                private readonly ListView view;
                private int pos;
                public ListIterator(ListView view) { this.view = view; }
                public bool hasNext() => pos < view.items.Count;
                public object next() => view.items[pos++];
                public void remove()
                {
                    var cur = view.items[pos - 1];
                    view.owner.remove(view.keys ? cur : ((Map.Entry)cur).getKey());
                }
            }
        }
    }

    public partial class Hashtable : HashMap { }

    public partial class Locale
    {
        private readonly string language;
        private readonly string country;

        public Locale(string language) : this(language, "") { }

        public Locale(string language, string country)
        {
            // Java throws NullPointerException for a null language or country, but this stub turns
            // null into an empty string.
            this.language = (language ?? "").ToLowerInvariant();
            this.country = (country ?? "").ToUpperInvariant();
        }

        public static Locale getDefault()
        {
            var ci = CultureInfo.CurrentCulture;
            if (ci.Name.Length == 0)
                return new Locale("en");        // the invariant culture
            return new Locale(ci.TwoLetterISOLanguageName, ci.IsNeutralCulture ? "" : new RegionInfo(ci.Name).TwoLetterISORegionName);
        }

        public string getLanguage() => language;
        public string getCountry() => country;
        public override string ToString() => country.Length == 0 ? language : language + "_" + country;
        public override bool Equals(object o) => o is Locale l && l.language == language && l.country == country;
        public override int GetHashCode() => ToString().GetHashCode();
    }
}
