/*
 * Enumerates two mesh shapes, regular and curved, and nothing else.
 */
namespace evmevo
{
	public enum EvmevoMeshType {
		Regular,
		Curved
	}
}
