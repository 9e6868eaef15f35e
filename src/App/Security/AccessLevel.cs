/*
 * Three access levels with explicit values 0 to 2; Default is the zero value.
 */
namespace App.Security
{
    enum AccessLevel
    {
        Default=0,
        Restricted=1,
        Full=2
    }
}
