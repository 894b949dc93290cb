// Stands in for the concrete node classes of Serialize.Linq (Serialize.Linq.Nodes), which is not
// served here: each turns back into the Expression it was made from.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.Serialization;

namespace Serialize.Linq.Nodes
{
    [DataContract]
    public sealed class LambdaExpressionNode : ExpressionNode
    {
        [DataMember]
        public ExpressionNode Body { get; set; }

        [DataMember]
        public List<ParameterExpressionNode> Parameters { get; set; }

        internal override Expression ToExpression(ExpressionContext context)
        {
            var parameters = Parameters.Select(item => (ParameterExpression)item.ToExpression(context)).ToList();
            return Expression.Lambda(TypeName.Resolve(Type), Body.ToExpression(context), parameters);
        }
    }

    [DataContract]
    public sealed class ParameterExpressionNode : ExpressionNode
    {
        [DataMember]
        public string Name { get; set; }

        internal override Expression ToExpression(ExpressionContext context)
        {
            if (!context.Parameters.TryGetValue(Name, out var parameter))
            {
                context.Parameters[Name] = parameter = Expression.Parameter(TypeName.Resolve(Type), Name);
            }
            return parameter;
        }
    }

    /// <summary>
    /// The value travels as an invariant string and is converted back with the type's converter.
    /// </summary>
    [DataContract]
    public sealed class ConstantExpressionNode : ExpressionNode
    {
        [DataMember]
        public string Value { get; set; }

        [DataMember]
        public bool IsNull { get; set; }

        internal static ConstantExpressionNode From(ConstantExpression constant)
        {
            var type = Nullable.GetUnderlyingType(constant.Type) ?? constant.Type;
            return new ConstantExpressionNode
            {
                NodeType = constant.NodeType,
                Type = TypeName.Of(constant.Type),
                IsNull = constant.Value == null,
                // Times keep their ticks and kind ("o"); other values take their type's converter.
                Value = constant.Value == null ? null : constant.Value is DateTime time ? time.ToString("o", CultureInfo.InvariantCulture) : TypeDescriptor.GetConverter(type).ConvertToInvariantString(constant.Value),
            };
        }

        internal override Expression ToExpression(ExpressionContext context)
        {
            var type = TypeName.Resolve(Type);
            if (IsNull)
            {
                return Expression.Constant(null, type);
            }
            var valueType = Nullable.GetUnderlyingType(type) ?? type;
            var value = valueType == typeof(DateTime) ? DateTime.Parse(Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) : TypeDescriptor.GetConverter(valueType).ConvertFromInvariantString(Value);
            return Expression.Constant(value, type);
        }
    }

    [DataContract]
    public sealed class MemberExpressionNode : ExpressionNode
    {
        [DataMember]
        public ExpressionNode Expression { get; set; }

        [DataMember]
        public string DeclaringType { get; set; }

        [DataMember]
        public string MemberName { get; set; }

        internal override System.Linq.Expressions.Expression ToExpression(ExpressionContext context)
        {
            var member = TypeName.Resolve(DeclaringType).GetMember(MemberName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).First();
            return System.Linq.Expressions.Expression.MakeMemberAccess(Expression?.ToExpression(context), member);
        }
    }

    [DataContract]
    public sealed class BinaryExpressionNode : ExpressionNode
    {
        [DataMember]
        public ExpressionNode Left { get; set; }

        [DataMember]
        public ExpressionNode Right { get; set; }

        internal override Expression ToExpression(ExpressionContext context)
        {
            return Expression.MakeBinary(NodeType, Left.ToExpression(context), Right.ToExpression(context));
        }
    }

    [DataContract]
    public sealed class UnaryExpressionNode : ExpressionNode
    {
        [DataMember]
        public ExpressionNode Operand { get; set; }

        internal override Expression ToExpression(ExpressionContext context)
        {
            return Expression.MakeUnary(NodeType, Operand.ToExpression(context), TypeName.Resolve(Type));
        }
    }

    [DataContract]
    public sealed class MethodCallExpressionNode : ExpressionNode
    {
        [DataMember]
        public ExpressionNode Object { get; set; }

        [DataMember]
        public string DeclaringType { get; set; }

        [DataMember]
        public string MethodName { get; set; }

        /// <summary>
        /// One entry per parameter; null where the parameter type is generic in the method
        /// definition, so overloads are told apart by the other parameters.
        /// </summary>
        [DataMember]
        public List<string> ParameterTypes { get; set; }

        [DataMember]
        public List<string> GenericArguments { get; set; }

        [DataMember]
        public List<ExpressionNode> Arguments { get; set; }

        internal override Expression ToExpression(ExpressionContext context)
        {
            var parameterTypes = ParameterTypes.Select(item => item == null ? null : TypeName.Resolve(item)).ToList();
            var method = TypeName.Resolve(DeclaringType).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)
                .Where(item => item.Name == MethodName && item.GetGenericArguments().Length == GenericArguments.Count)
                .First(item =>
                {
                    var parameters = item.GetParameters();
                    return parameters.Length == parameterTypes.Count && parameters.Select((parameter, index) => parameterTypes[index] == null || parameterTypes[index] == parameter.ParameterType).All(match => match);
                });
            if (method.IsGenericMethodDefinition)
            {
                method = method.MakeGenericMethod(GenericArguments.Select(TypeName.Resolve).ToArray());
            }
            return Expression.Call(Object?.ToExpression(context), method, Arguments.Select(item => item.ToExpression(context)));
        }
    }
}
