using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using TALNEVEX.Mobile.Core.Models;
using TALNEVEX.Mobile.Modules;

namespace KnowYourCustomer.Helpers
{
    /// <summary>
    /// Binds the type names of a journey reply only to the module and model types (and to lists,
    /// dictionaries and arrays of them), so a reply cannot make the app create any other type.
    /// </summary>
    public class ModuleTypesBinder : DefaultSerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            var type = base.BindToType(assemblyName, typeName);

            if (!IsModelType(type))
            {
                throw new JsonSerializationException($"Type {typeName} is not a module or model type.");
            }

            return type;
        }

        private static bool IsModelType(Type type)
        {
            if (type.IsArray)
            {
                return IsModelType(type.GetElementType());
            }

            if (type.IsGenericType)
            {
                return type.Namespace == "System.Collections.Generic" && type.GetGenericArguments().All(IsModelType);
            }

            return type.Assembly == typeof(ModuleModel).Assembly || type.Assembly == typeof(IdentityLoginResponseModel).Assembly
                || type.IsPrimitive || type == typeof(string);
        }
    }
}
