namespace CA.Core.Components.Security.Validation
{
    /// <summary>
    /// The outcome of a component content validation: a <see cref="SuccessfulContentValidation"/>
    /// or a <see cref="FailedContentValidation"/>.
    /// </summary>
    public interface IContentValidation
    {
    }
}
