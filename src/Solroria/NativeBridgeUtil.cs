/*
 * Reflection helpers that test whether a type derives from another and whether a type or method
 * carries given attributes. The attribute checks pass false for inherit, so only attributes
 * declared directly on the member count.
 */
using System;
using System.Reflection;
using UnityEngine;

namespace Solroria
{
    public static class NativeBridgeUtil
    {
        public static bool IsSubClassOf(Type type, Type baseType)
        {
            // Starts at the base type, so a type is not its own subclass: IsSubClassOf(X, X) is
            // false. The loop ends when it reaches the null base beyond object.
            Type b = type.BaseType;
            while (b != null)
            {
                if (b.Equals(baseType)) return true;
                b = b.BaseType;
            }
            return false;
        }

        public static bool HasAttribute<T>(Type type)
        {
            // Attributes declared only on a base class are not seen.
            return 0 != type.GetCustomAttributes(typeof(T), false).Length;
        }

        public static bool HasAttribute(MethodInfo methodIndo, params Type[] attributes)
        {
            // True if any of the listed attributes is present; with no attributes passed the
            // result is false.
            bool has = false;
            foreach (Type type in attributes)
            {
                has = 0 != methodIndo.GetCustomAttributes(type, false).Length;
                if (has) break;
            }
            return has;
        }

    }
}
