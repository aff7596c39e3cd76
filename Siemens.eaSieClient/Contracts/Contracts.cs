// The namespace that HttpHelperFactory imports; nothing in it is used yet.
namespace Siemens.eaSieClient.Contracts
{
}
