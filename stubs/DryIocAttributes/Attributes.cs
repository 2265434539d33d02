// Replacement for the DryIocAttributes library: the MEF-based export, import and reuse attributes the callers use.
using System;
using System.ComponentModel.Composition;

namespace DryIocAttributes
{
    /// <summary>What to do when the service is already exported (maps to DryIoc's IfAlreadyRegistered).</summary>
    public enum IfAlreadyExported { AppendNotKeyed, Throw, Keep, Replace, AppendNewImplementation }

    public enum ReuseType { Transient, Singleton }

    /// <summary>MEF export with a contract key of any type and a rule for repeated exports.</summary>
    public class ExportExAttribute : ExportAttribute
    {
        public ExportExAttribute() { }

        public ExportExAttribute(Type contractType, IfAlreadyExported ifAlreadyExported = IfAlreadyExported.AppendNotKeyed)
            : base(contractType) { IfAlreadyExported = ifAlreadyExported; }

        public ExportExAttribute(object contractKey, IfAlreadyExported ifAlreadyExported = IfAlreadyExported.AppendNotKeyed)
            : base(contractKey as string) { ContractKey = contractKey; IfAlreadyExported = ifAlreadyExported; }

        public object ContractKey { get; set; }

        public IfAlreadyExported IfAlreadyExported { get; set; }
    }

    /// <summary>MEF import of the service exported under the given contract key.</summary>
    public class ImportExAttribute : ImportAttribute
    {
        public ImportExAttribute(object contractKey) : base(contractKey as string) { ContractKey = contractKey; }

        public object ContractKey { get; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
    public class ReuseAttribute : Attribute
    {
        public ReuseAttribute(ReuseType reuseType) { ReuseType = reuseType; }

        public ReuseType ReuseType { get; }
    }

    public class TransientReuseAttribute : ReuseAttribute
    {
        public TransientReuseAttribute() : base(ReuseType.Transient) { }
    }
}

// The older attribute namespace some callers import: the same attributes under DryIoc.Attributes names.
namespace DryIoc.Attributes
{
    public enum ReuseType { Transient, Singleton }

    public class ReuseAttribute : DryIocAttributes.ReuseAttribute
    {
        public ReuseAttribute(ReuseType reuseType) : base((DryIocAttributes.ReuseType)reuseType) { }
    }

    public class ExportAttribute : System.ComponentModel.Composition.ExportAttribute
    {
        public ExportAttribute(Type contractType, string contractName = null) : base(contractName, contractType) { }
    }

    public class ExportExAttribute : DryIocAttributes.ExportExAttribute
    {
        public ExportExAttribute(Type contractType, DryIocAttributes.IfAlreadyExported ifAlreadyExported = DryIocAttributes.IfAlreadyExported.AppendNotKeyed)
            : base(contractType, ifAlreadyExported) { }
    }
}
