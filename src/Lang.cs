/*
 * Names two language choices: Chinese and English.
 */
namespace MagicBeanDirectedGrowth;

internal enum Lang
{
    Chinese,
    English
}
