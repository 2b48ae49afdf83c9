/*
 * Reports a variable parsing problem by variable name and message text.
 */
namespace SelmeTix.Installation
{
    public
    delegate
    void VariableParsingErrorDelegate( string varName, string message );
}
