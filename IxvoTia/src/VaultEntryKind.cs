/*
 * Vault entry kinds, from logins to secure notes, numbered 0 to 8.
 */
namespace IxvoTia;

public enum VaultEntryKind
{
    login = 0,
    creditCard = 1,
    identity = 2,
    bankAccount = 3,
    driversLicense = 4,
    passport = 5,
    socialSecurityNumber = 6,
    apiCredential = 7,
    secureNote = 8,
}
