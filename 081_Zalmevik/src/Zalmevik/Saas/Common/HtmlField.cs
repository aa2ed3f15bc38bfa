/*
 * Plain enumeration of ten names with no explicit values, so they run from zero.
 */
namespace Zalmevik.Saas.Common
{
    public enum HtmlField
    {
        PageTitle,
        Input,
        CheckBox,
        Form,
        FormMethod,
        FormContent,
        Inputs,
        Refresh,
        NoScriptRefresh,
        PageId
    } ;
}
