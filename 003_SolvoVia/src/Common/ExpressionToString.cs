/*
 * Turns a parameterless lambda into readable text that shows each subexpression with the value it
 * evaluates to, one per line, indented by nesting depth. Visit walks the expression tree
 * recursively and builds an ExpressionElement for each node, putting together the node's
 * source-like text from its children's text. Each ExpressionElement constructor compiles and runs
 * its own node separately, then turns the result into JSON, a type description or exception text.
 * The public ToString runs Visit on the root and joins the element lines.
 */
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using SolvoVia.Common;
using SolvoVia.Common.Reflection;
using System;
using System.Linq;
using JetBrains.Annotations;
using System.Runtime.CompilerServices;

namespace SolvoVia.Common
{
	public static class ExpressionToString
	{
		/// <summary>
		/// Holds one node's display text, its evaluated value text and the child elements that
		/// explain it; type holds the expression node's class name, not the value's type.
		/// </summary>
		[SkipValidateEquals]
		private class ExpressionElement : ReflectionEquatable<ExpressionElement>
		{
			public readonly string expression, value, type;
			private readonly ExpressionElement[] subExpressions;

			public ExpressionElement(string expression, [CanBeNull] Expression value, params ExpressionElement[] subExpressions)
			{
				this.subExpressions = subExpressions.Where(e => e != null).ToArray();
				if (value != null)
				{
					type = value.GetType().Name;
					// Values of compiler-generated types, such as closure objects holding captured
					// variables, get empty text, which makes ToStrings print nothing for this node
					// or its children.
					if (value.Type.GetTypeInfo().GetCustomAttribute<CompilerGeneratedAttribute>() != null)
					{
						this.expression = "";
						this.value = "";
						return;
					}
					object obj;
					try
					{
						// Each node is compiled and run on its own, so a subtree is evaluated
						// again at every level above it; an exception thrown while doing so
						// becomes the value text instead of propagating.
						obj = Expression.Lambda<Func<object>>(Expression.Convert(value, typeof (object))).Compile().Invoke();
					}
					catch (Exception ex)
					{
						obj = ex.ToShortString();
					}
					this.value = ObjectToString(obj);
				}
				// Constants are given empty text, so they display as their own value.
				this.expression = string.IsNullOrEmpty(expression) ? this.value : expression;
			}

			private string ObjectToString(object obj)
			{
				if (obj == null)
					return "(null)";
				var type = obj.GetFastType();
				// Only hashable, enumerable or IsJallatiaAssembly types are serialized. Caches are
				// excluded and described only by their type name.
				if ((type.DefinesHashCode() || obj is System.Collections.IEnumerable || type.AsType().IsJallatiaAssembly()) && !(obj is BaseCache || obj is GlobalCache))
					return SolvoVia.Common.Json.Serialize(obj);
				return "(instance of " + type.GetFriendlyName() + ")";
			}
				
			/// <summary>
			/// Nodes without a value print nothing. When text equals value, as for a constant, the
			/// node and its children are skipped; otherwise it prints "text is value" and then each
			/// child's lines, four spaces deeper per level.
			/// </summary>
			private IEnumerable<string> ToStrings()
			{
				if (!string.IsNullOrEmpty(value))
				{
					if (expression == value)
						yield break;
					if (string.IsNullOrEmpty(expression))
						yield return value;
					else
						yield return expression + " is " + value;
					foreach (var expressionElement in subExpressions)
						foreach (var s in expressionElement.ToStrings())
							yield return "    " + s;
				}
			}

			public override string ToString()
			{
				return string.Join("\n", ToStrings());
			}
		}

		/// <summary>
		/// Convert maps to empty text; unlisted node types fall back to their enum name, such as
		/// Modulo.
		/// </summary>
		private static string ExpressionTypeToString(ExpressionType expression)
		{
			switch (expression)
			{
				case ExpressionType.Add:
					return "+";
				case ExpressionType.Equal:
					return "==";
				case ExpressionType.NotEqual:
					return "!=";
				case ExpressionType.LessThan:
					return "<";
				case ExpressionType.GreaterThan:
					return ">";
				case ExpressionType.Subtract:
					return "-";
				case ExpressionType.OrElse:
					return "||";
				case ExpressionType.AndAlso:
					return "&&";
				case ExpressionType.Multiply:
					return "*";
				case ExpressionType.Divide:
					return "/";
				case ExpressionType.Not:
					return "!";
				case ExpressionType.Convert:
					return "";
				default:
					return expression.ToString();
			}
		}

		private static ExpressionElement Visit(Expression expression)
		{
			if (expression == null)
				return null;
			if (expression is UnaryExpression)
			{
				var expr = (UnaryExpression)expression;
				var op = Visit(expr.Operand);
				// Casts are transparent: the operand's element is returned in place of the cast.
				if (expr.NodeType == ExpressionType.Convert) //Do nothing
					return op;
				return new ExpressionElement(ExpressionTypeToString(expr.NodeType) + "(" + op.expression + ")", expression, op);
			}
			if (expression is BinaryExpression)
			{
				var binaryExpression = (BinaryExpression)expression;
				var left = Visit(binaryExpression.Left);
				var right = Visit(binaryExpression.Right);
				return new ExpressionElement(left.expression + " " + ExpressionTypeToString(binaryExpression.NodeType) + " " + right.expression, expression, left, right);
			}
			if (expression is MemberExpression)
			{
				var memberExpression = (MemberExpression)expression;
				var source = Visit(memberExpression.Expression);
				// Static members have no source expression, so they fall through the remaining
				// checks to the generic text at the end.
				if (source != null)
					return new ExpressionElement(source.expression.Append(".", memberExpression.Member.Name), expression, source);
			}
			if (expression is LambdaExpression)
			{
				return Visit(((LambdaExpression)expression).Body);
			}
			if (expression is ConstantExpression)
			{
				var constantExpression = (ConstantExpression)expression;
				return new ExpressionElement("", constantExpression);
			}
			if (expression is MethodCallExpression)
			{
				var methodCallExpression = (MethodCallExpression)expression;
				var args = new List<ExpressionElement> { Visit(methodCallExpression.Object) };
				if (methodCallExpression.Method.IsStatic)
					args[0] = new ExpressionElement(methodCallExpression.Method.DeclaringType.GetFriendlyName(), null);
				args.AddRange(methodCallExpression.Arguments.Select(Visit));
				return new ExpressionElement(args[0].expression + "." + methodCallExpression.Method.Name + "(" + string.Join(", ", args.Skip(1).Select(s => s.expression)) + ")", expression, args.ToArray());
			}

			return new ExpressionElement(expression.ToString(), expression);
		}

		/// <summary>
		/// Returns null for a null condition. When no line is printed, for example when the body is
		/// a lone constant, the root's value text is returned instead.
		/// </summary>
		[CanBeNull]
		internal static string ToString<TResult>([CanBeNull] Expression<Func<TResult>> condition)
		{
			var op = Visit(condition);
			if (op != null)
			{
				var result = op.ToString();
				if (string.IsNullOrEmpty(result))
					result = op.value;
				return result;
			}
			return null;
		}
	}
}
