/*
 * Declares code-analysis annotation attributes that hold no logic of their own. They only record
 * what they are given and where they may be applied. The `using static System.AttributeTargets`
 * import lets the usage lists name Field, Method, Parameter, Property, Class and similar targets
 * without a prefix. Only LocalizationRequired and BaseTypeRequired carry a value; every other
 * attribute is a bare marker.
 */
using System;
using static System.AttributeTargets;

namespace eaSie.Annotations
{

    /// <summary>
    /// ItemNotNull Attribute
    /// http://www.jetbrains.com/resharper/help/Code_Analysis__Value_Analysis__Null_Values.html
    /// </summary>

    [AttributeUsage(AttributeTargets.Delegate | Field | Method | Parameter | Property)]
    public sealed class ItemNotNullAttribute : Attribute
    {
        /// <summary>
        /// Marker only; its meaning comes from which element it is placed on. In the usage list
        /// above, Delegate is qualified so it cannot clash with the System.Delegate type brought in
        /// by `using System`.
        /// </summary>
        public ItemNotNullAttribute() { }
    }

    /// <summary>
    /// ItemCanBeNull Attribute
    /// http://www.jetbrains.com/resharper/help/Code_Analysis__Value_Analysis__Null_Values.html
    /// </summary>

    [AttributeUsage(AttributeTargets.Delegate | Field | Method | Parameter | Property)]
    public sealed class ItemCanBeNullAttribute : Attribute
    {
        /// <summary>
        /// Marker only, with the same targets as ItemNotNull.
        /// </summary>
        public ItemCanBeNullAttribute() { }
    }

    /// <summary>
    /// InvokerParameterName Attribute
    /// http://www.jetbrains.com/resharper/help/Code_Analysis__Code_Annotations.html
    /// </summary>

    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class InvokerParameterNameAttribute : Attribute
    {
        /// <summary>
        /// Marker only, and it can be placed on parameters alone.
        /// </summary>
        public InvokerParameterNameAttribute() { }
    }

    /// <summary>
    /// LocalizationRequired Attribute
    /// http://www.jetbrains.com/resharper/help/Code_Analysis__Code_Annotations.html
    /// </summary>

    [AttributeUsage(All)]
    public sealed class LocalizationRequiredAttribute : Attribute
    {
        /// <summary>
        /// Chains to the bool constructor with true, so a bare [LocalizationRequired] means
        /// Required is true.
        /// </summary>
        public LocalizationRequiredAttribute() : this(true) { }
        /// <summary>
        /// The flag is stored exactly as passed, and nothing here interprets it.
        /// </summary>
        public LocalizationRequiredAttribute(bool required) { Required = required; }
        /// <summary>
        /// The private setter makes the value fixed once the constructor has run.
        /// </summary>
        public bool Required { get; private set; }
    }

    /// <summary>
    /// CannotApplyEqualityOperator Attribute
    /// http://www.jetbrains.com/resharper/help/Code_Analysis__Code_Annotations.html
    /// </summary>

    [AttributeUsage(Class | Interface | Struct)]
    public sealed class CannotApplyEqualityOperatorAttribute : Attribute
    {
        /// <summary>
        /// Marker only, for classes, interfaces and structs.
        /// </summary>
        public CannotApplyEqualityOperatorAttribute() { }
    }

    /// <summary>
    /// NotNull Attribute
    /// http://www.jetbrains.com/resharper/help/Code_Analysis__Value_Analysis__Null_Values.html
    /// </summary>

    [AttributeUsage(AttributeTargets.Delegate | Field | Method | Parameter | Property)]
    public sealed class NotNullAttribute : Attribute
    {
        /// <summary>
        /// Marker only; nothing here enforces non-null values at run time.
        /// </summary>
        public NotNullAttribute() { }
    }

    /// <summary>
    /// BaseTypeRequired Attribute
    /// http://www.jetbrains.com/resharper/help/Code_Analysis__Code_Annotations.html
    /// </summary>

    [AttributeUsage(Class, AllowMultiple = true)]
    [BaseTypeRequired(typeof(Attribute))]
    public sealed class BaseTypeRequiredAttribute : Attribute
    {
        /// <summary>
        /// The attribute is applied to itself with typeof(Attribute), so it only suits attribute
        /// classes, and AllowMultiple lets a class list several base types.
        /// </summary>
        public BaseTypeRequiredAttribute([NotNull] Type baseType)
        {
            // Stored without a null check; the NotNull mark on the parameter states the
            // expectation but enforces nothing.
            BaseType = baseType;
        }
        /// <summary>
        /// Read-only after construction because the setter is private.
        /// </summary>
        [NotNull] public Type BaseType { get; private set; }
    }

    /// <summary>
    /// InstantHandle Attribute
    /// http://www.jetbrains.com/resharper/help/Code_Analysis__Code_Annotations.html
    /// </summary>

    [AttributeUsage(Parameter)]
    public sealed class InstantHandleAttribute : Attribute
    {
        /// <summary>
        /// Marker for parameters only.
        /// </summary>
        public InstantHandleAttribute() { }
    }

    /// <summary>
    /// Pure Attribute
    /// http://www.jetbrains.com/resharper/help/Code_Analysis__Code_Annotations.html
    /// </summary>

    [AttributeUsage(System.AttributeTargets.Method)]
    public sealed class PureAttribute : System.Attribute
    {
        /// <summary>
        /// Marker for methods only.
        /// </summary>
        public PureAttribute() { }
    }

    /// <summary>
    /// NotifyPropertyChangedInvocator Attribute
    /// http://www.jetbrains.com/resharper/help/Code_Analysis__Code_Annotations.html
    /// </summary>

    [AttributeUsage(System.AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : System.Attribute
    {
        /// <summary>
        /// Marker for methods only.
        /// </summary>
        public NotifyPropertyChangedInvocatorAttribute() { }
    }
}
