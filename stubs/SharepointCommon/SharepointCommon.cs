/*
 * Stand-in for the SharepointCommon library, which no package registry serves: typed access to
 * SharePoint lists. WebFactory opens a web, IQueryWeb finds a list by title, and IQueryList<T>
 * maps each list item onto a model whose virtual properties are named after the list's fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.SharePoint;

namespace SharepointCommon
{
    /// <summary>Base of the list item models.</summary>
    public class Item
    {
        public virtual int Id { get; set; }
    }

    /// <summary>The value of a person (user) field.</summary>
    public class Person
    {
        public virtual int Id { get; set; }
    }

    public interface IQueryWeb : IDisposable
    {
        SPWeb Web { get; }
        void Unsafe();
        void Elevate();
        IQueryList<T> GetByName<T>(string listName) where T : Item, new();
    }

    public interface IQueryList<T> where T : Item, new()
    {
        IEnumerable<T> Items();
        void Add(T entity);
        void Update(T entity, bool incrementVersion, params Expression<Func<T, object>>[] selectors);
    }

    public static class WebFactory
    {
        /// <summary>Works on the given web, as its current user; the caller keeps disposing it.</summary>
        public static IQueryWeb Open(SPWeb web) { return new QueryWeb(web, false); }

        /// <summary>Works on the root web of the site collection, as the system account.</summary>
        public static IQueryWeb Elevated(Guid siteId) { return new QueryWeb(new SPSite(siteId).RootWeb, true); }
    }

    internal class QueryWeb : IQueryWeb
    {
        /// <summary>Whether Web was opened here, and so is disposed here.</summary>
        private bool owned;

        internal QueryWeb(SPWeb web, bool owned)
        {
            Web = web;
            this.owned = owned;
        }

        public SPWeb Web { get; private set; }

        public void Unsafe() { Web.AllowUnsafeUpdates = true; }

        public void Elevate()
        {
            Web = new SPSite(Web.Site.ID).OpenWeb(Web.ID);
            owned = true;
        }

        public IQueryList<T> GetByName<T>(string listName) where T : Item, new()
        {
            SPList list = Web.Lists.TryGetList(listName);
            if (list == null) throw new SPException("List '" + listName + "' not found in " + Web.Url + ".");
            return new QueryList<T>(list);
        }

        public void Dispose() { if (owned) Web.Dispose(); }
    }

    internal class QueryList<T> : IQueryList<T> where T : Item, new()
    {
        private readonly SPList list;

        internal QueryList(SPList list) { this.list = list; }

        /// <summary>The model's properties that stand for list fields: every public virtual one but Id.</summary>
        private static IEnumerable<PropertyInfo> Mapped()
        {
            return typeof(T).GetProperties().Where(p => p.Name != "Id" && p.CanWrite && p.GetSetMethod().IsVirtual);
        }

        public IEnumerable<T> Items()
        {
            foreach (SPListItem item in list.Items)
            {
                T entity = new T { Id = item.ID };
                foreach (PropertyInfo property in Mapped())
                    property.SetValue(entity, FromField(item[property.Name], property.PropertyType));
                yield return entity;
            }
        }

        public void Add(T entity)
        {
            SPListItem item = list.Items.Add();
            Write(item, entity, Mapped());
            entity.Id = item.ID;
        }

        /// <summary>Writes the selected properties, or all of them when none is selected, to the entity's item.</summary>
        public void Update(T entity, bool incrementVersion, params Expression<Func<T, object>>[] selectors)
        {
            IEnumerable<PropertyInfo> properties = Mapped();
            if (selectors != null && selectors.Length > 0)
            {
                List<string> names = selectors.Select(s => ((MemberExpression)(s.Body is UnaryExpression ? ((UnaryExpression)s.Body).Operand : s.Body)).Member.Name).ToList();
                properties = properties.Where(p => names.Contains(p.Name));
            }
            Write(list.GetItemById(entity.Id), entity, properties);
        }

        private static void Write(SPListItem item, T entity, IEnumerable<PropertyInfo> properties)
        {
            foreach (PropertyInfo property in properties)
            {
                object value = property.GetValue(entity);
                Person person = value as Person;
                item[property.Name] = person != null ? person.Id + ";#" : value;
            }
            item.Update();
        }

        private static object FromField(object value, Type type)
        {
            if (type == typeof(Person))
            {
                if (value == null) return null;
                string text = value.ToString();
                int separator = text.IndexOf(";#");
                return new Person { Id = int.Parse(separator < 0 ? text : text.Substring(0, separator)) };
            }
            if (type == typeof(string)) return value == null ? null : value.ToString();
            if (value == null || value as string == "") return type.IsValueType ? Activator.CreateInstance(type) : null;
            return Convert.ChangeType(value, type);
        }
    }
}
