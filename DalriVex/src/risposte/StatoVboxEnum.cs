/*
 * States of a VBox setup, numbered in steps of ten from zero.
 */
namespace DalriVex.risposte
{
	public enum StatoVboxEnum
	{
		non_definito				= 0,
		da_configurare				= 10,
		in_configurazione			= 20,
		configurata					= 30
	}
}
