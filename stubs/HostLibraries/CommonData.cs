// Stand-in for the host application's DalleRex.CommonData library: the objects of its database and
// the event types that the plug-in uses, with only the members that are called.
using System;
using System.Collections.Generic;
using DalleRex.Messages;

namespace DalleRex.CommonData
{
    public enum ObjectType
    {
        Root,
        Server,
        Subnet,
        Data,
        Group,
        Site,
        LoggingFunction
    }

    /// <summary>
    /// One object of the database. A site is a remote data logger reached by phone; its children are
    /// its logging functions.
    /// </summary>
    public class PWObject
    {
        private List<PWObject> m_Children = new List<PWObject>();

        public PWObject(string a_Name, ObjectType a_Type, PWObject a_Parent)
        {
            Name = a_Name;
            DataObjectType = a_Type;
            Parent = a_Parent;
        }

        public string Name { get; internal set; }

        public ObjectType DataObjectType { get; private set; }

        public PWObject Parent { get; private set; }

        public List<PWObject> Children
        {
            get { return m_Children; }
        }

        public string PhoneNumber { get; set; }

        public string LoggerFamily { get; set; }

        /// <summary>
        /// The time between two records of a logging function.
        /// </summary>
        public TimeSpan LoggingInterval { get; set; }

        public bool IsSite()
        {
            return DataObjectType == ObjectType.Site;
        }

        public bool IsLoggingFunction()
        {
            return DataObjectType == ObjectType.LoggingFunction;
        }
    }

    /// <summary>
    /// Raised to ask for a site's gaps; true when the request was sent.
    /// </summary>
    public delegate bool GapsEventHandler(object sender, GapsEventArgs args);

    public class BooleanEventArgs : EventArgs
    {
        public BooleanEventArgs(bool a_Set)
        {
            Set = a_Set;
        }

        public bool Set { get; private set; }
    }

    public delegate void BooleanEventHandler(object sender, BooleanEventArgs e);
}
