// Part of the Facebook SDK stand-in: a JSON object of a Graph answer, read through dynamic members
// or as a dictionary; a member that the JSON lacks reads as null.
using System.Collections.Generic;
using System.Dynamic;
using System.Linq.Expressions;

namespace Facebook
{
    public class GraphObject : Dictionary<string, object>, IDynamicMetaObjectProvider
    {
        public DynamicMetaObject GetMetaObject(Expression parameter)
        {
            return new MetaObject(parameter, this);
        }

        private class MetaObject : DynamicMetaObject
        {
            public MetaObject(Expression expression, GraphObject value) : base(expression, BindingRestrictions.Empty, value) { }

            public override DynamicMetaObject BindGetMember(GetMemberBinder binder)
            {
                Expression self = Expression.Convert(Expression, typeof(IReadOnlyDictionary<string, object>));
                Expression member = Expression.Call(typeof(CollectionExtensions), "GetValueOrDefault", new[] { typeof(string), typeof(object) }, self, Expression.Constant(binder.Name));
                return new DynamicMetaObject(member, BindingRestrictions.GetTypeRestriction(Expression, typeof(GraphObject)));
            }
        }
    }
}
