/*
 * Names the three states a licence can be in: trial, licensed and expired.
 */
namespace MasterCleaner.Services
{
    public enum LicenseStatus { Trial, Licensed, Expired }
}
