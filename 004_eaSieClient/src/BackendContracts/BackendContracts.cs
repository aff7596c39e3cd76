// The namespace of the eaSie backend's contracts, imported beside the chat contracts; nothing in it is used yet.
namespace Siemens.Welrator.eaSie.BackendContracts
{
}
