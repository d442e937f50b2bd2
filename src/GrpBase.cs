/*
 * Declares the abstract shape of a group: ID, name, Unknown flag and article loading. It binds a
 * session through the base class and routes equality operators to the virtual Equals.
 */
using System;
using QuaneRen.MP2003.Documents.Services;

namespace QuaneRen.MP2003.Documents.Domain
{
    public abstract class GrpBase : SessionContextObject
    {
        #region Properties
        public abstract bool IsUnknown { get;}

        public abstract int GrpID { get;}

        public abstract string GrpName { get;}

        #endregion

        #region LoadGrpArt()

        public abstract Art[] LoadGrpArt();
        #endregion

        #region Constructors
        internal GrpBase(Session session) : base(session)
        {
        }
        #endregion

        #region Overloads operator
        /// <summary>
        /// object.Equals handles nulls and same references first and then calls the virtual Equals,
        /// so Grp's ID comparison decides the result.
        /// </summary>
        public static bool operator == (GrpBase obj1, GrpBase obj2)
        {
            return object.Equals(obj1, obj2);
        }

        public static bool operator != (GrpBase obj1, GrpBase obj2)
        {
            return !(obj1 == obj2);
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
    }
}
