// Stand-in for the tester's PHY driver (Ins.GtPhy.GT): plain simulated DPS8 cards, nothing analog.
// Initial finds one card per slot of the setting DPS8_SIM_SLOTS (comma-separated, default "5,6")
// with the hardware version of DPS8_SIM_HWVER (default 2), and keeps the cards it found until
// Close. Each card is a register file with its identity and power preset; the AD5560 of each
// channel, the EEPROM, the calibration BRAM and the MAX switch sit behind their command registers,
// each with a read FIFO; DMA is a word memory by byte address. A card powers up working: ADC
// conversion done (0x228 = 1), the active-low alarm flags of AD5560 0x43 and 0x44 at "no alarm"
// (0xFF00), and each write of AD5560 FIN (0x08) kept under 0x50 too, as the FPGA's virtual FIN.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ins.GtPhy
{
    /// <summary>
    /// Every register and DMA call walks the handle list and resolves each handle through Find,
    /// which throws for a handle that is not a current card. It then moves lengths[k] words, one
    /// per 4 bytes from offsets[k] or addresses[k], and every call returns 0. Handles run 1, 2 and
    /// so on in slot order, and a card's base address is 0x40000000 plus its slot shifted left by
    /// 20, so slot 5 gives 0x40500000. Initial builds cards only when none exist, so register state
    /// lasts across Initial calls until Close. A register or DMA word never written reads 0. A
    /// device command with bit 31 set queues the addressed cell's value, while one without stores
    /// its low 16 bits.
    /// </summary>
    public static class GT
    {
        private const uint Ad5560Command = 0x30;
        private const uint EepromCommand = 0x710;

        private sealed class SubDevice
        {
            public readonly Dictionary<uint, uint> Cells = new Dictionary<uint, uint>();
            public readonly Queue<uint> Fifo = new Queue<uint>();
        }

        private sealed class Card
        {
            public readonly Dictionary<uint, uint> Registers = new Dictionary<uint, uint>();
            public readonly Dictionary<ulong, uint> Memory = new Dictionary<ulong, uint>();
            public readonly Dictionary<uint, SubDevice> Devices = new[] { Ad5560Command, EepromCommand, 0x740u, 0x420u }
                .ToDictionary(command => command, command => new SubDevice());
        }

        private static readonly Dictionary<uint, Card> cards = new Dictionary<uint, Card>();

        public static int Initial(uint driverType, ref uint[] baseAddrList, ref uint[] handleList, ref uint foundCount)
        {
            if (cards.Count == 0)
            {
                uint hardwareVersion = uint.Parse(Setting("DPS8_SIM_HWVER", "2"));
                foreach (string slot in Setting("DPS8_SIM_SLOTS", "5,6").Split(','))
                {
                    Card card = new Card();
                    card.Registers[0x00] = 0x20200312;
                    card.Registers[0x04] = 0x10011701;
                    card.Registers[0x0C] = hardwareVersion;
                    card.Registers[0x14] = uint.Parse(slot.Trim());
                    card.Registers[0x508] = 0xFF;
                    card.Registers[0x524] = 0x01;
                    card.Registers[0x724] = 0x01;
                    card.Registers[0x228] = 0x01;
                    for (uint channel = 0; channel < 8; channel++)
                    {
                        card.Devices[Ad5560Command].Cells[channel << 8 | 0x43] = 0xFF00;
                        card.Devices[Ad5560Command].Cells[channel << 8 | 0x44] = 0xFF00;
                    }
                    cards.Add((uint)cards.Count + 1, card);
                }
            }
            foundCount = 0;
            foreach (KeyValuePair<uint, Card> entry in cards)
            {
                handleList[foundCount] = entry.Key;
                baseAddrList[foundCount] = 0x40000000 + (entry.Value.Registers[0x14] << 20);
                foundCount++;
            }
            return 0;
        }

        public static int Close()
        {
            cards.Clear();
            return 0;
        }

        public static int RegisterRead(uint[] handles, uint handleCount, uint[] offsets, uint[] lengths, ref List<List<uint>> data)
        {
            for (int k = 0; k < handleCount; k++)
            {
                for (int w = 0; w < lengths[k]; w++)
                {
                    uint value = Read(Find(handles[k]), offsets[k] + (uint)(4 * w));
                    if (w < data[k].Count) data[k][w] = value; else data[k].Add(value);
                }
            }
            return 0;
        }

        public static int RegisterRead(int[] handles, int handleCount, int[] offsets, int[] lengths, ref int[][] data)
        {
            for (int k = 0; k < handleCount; k++)
            {
                for (int w = 0; w < lengths[k]; w++)
                {
                    data[k][w] = (int)Read(Find((uint)handles[k]), (uint)(offsets[k] + 4 * w));
                }
            }
            return 0;
        }

        public static int RegisterWrite(uint[] handles, uint handleCount, uint[] offsets, uint[] lengths, List<List<uint>> data)
        {
            for (int k = 0; k < handleCount; k++)
            {
                for (int w = 0; w < lengths[k]; w++)
                {
                    Write(Find(handles[k]), offsets[k] + (uint)(4 * w), data[k][w]);
                }
            }
            return 0;
        }

        public static int RegisterWrite(int[] handles, int handleCount, int[] offsets, int[] lengths, int[][] data)
        {
            for (int k = 0; k < handleCount; k++)
            {
                for (int w = 0; w < lengths[k]; w++)
                {
                    Write(Find((uint)handles[k]), (uint)(offsets[k] + 4 * w), (uint)data[k][w]);
                }
            }
            return 0;
        }

        public static int DMARead(uint[] handles, uint handleCount, ulong[] addresses, uint[] lengths, ref List<List<uint>> data)
        {
            for (int k = 0; k < handleCount; k++)
            {
                Card card = Find(handles[k]);
                data[k] = Enumerable.Range(0, (int)lengths[k]).Select(w => Peek(card, addresses[k] + (ulong)(4 * w))).ToList();
            }
            return 0;
        }

        public static int DMARead(int[] handles, int handleCount, long[] addresses, int[] lengths, ref int[][] data)
        {
            for (int k = 0; k < handleCount; k++)
            {
                Card card = Find((uint)handles[k]);
                data[k] = Enumerable.Range(0, lengths[k]).Select(w => (int)Peek(card, (ulong)(addresses[k] + 4 * w))).ToArray();
            }
            return 0;
        }

        public static int DMAWrite(uint[] handles, uint handleCount, ulong[] addresses, uint[] lengths, List<List<uint>> data)
        {
            for (int k = 0; k < handleCount; k++)
            {
                for (int w = 0; w < lengths[k]; w++)
                {
                    Find(handles[k]).Memory[addresses[k] + (ulong)(4 * w)] = data[k][w];
                }
            }
            return 0;
        }

        public static int DMAWrite(int[] handles, int handleCount, long[] addresses, int[] lengths, int[][] data)
        {
            for (int k = 0; k < handleCount; k++)
            {
                for (int w = 0; w < lengths[k]; w++)
                {
                    Find((uint)handles[k]).Memory[(ulong)(addresses[k] + 4 * w)] = (uint)data[k][w];
                }
            }
            return 0;
        }

        private static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrWhiteSpace(value) ? fallback : value;
        }

        private static Card Find(uint handle)
        {
            Card card;
            if (!cards.TryGetValue(handle, out card))
            {
                throw new InvalidOperationException(string.Format("GT: no card with handle {0}", handle));
            }
            return card;
        }

        private static uint Peek(Card card, ulong address)
        {
            uint value;
            return card.Memory.TryGetValue(address, out value) ? value : 0;
        }

        private static uint Read(Card card, uint offset)
        {
            SubDevice device;
            // A result register sits 4 bytes above its command register and gives the oldest word
            // of that device's read FIFO.
            if (card.Devices.TryGetValue(offset - 4, out device))
            {
                return device.Fifo.Count > 0 ? device.Fifo.Dequeue() : 0;
            }
            // The empty flags of the AD5560 and EEPROM FIFOs sit 12 bytes above the command.
            if (offset == Ad5560Command + 0xC || offset == EepromCommand + 0xC)
            {
                return card.Devices[offset - 0xC].Fifo.Count == 0 ? 1u : 0u;
            }
            uint value;
            return card.Registers.TryGetValue(offset, out value) ? value : 0;
        }

        private static void Write(Card card, uint offset, uint value)
        {
            SubDevice device;
            if (!card.Devices.TryGetValue(offset, out device))
            {
                card.Registers[offset] = value;
                return;
            }
            bool read = (value & 0x80000000u) != 0;
            List<uint> cells = new List<uint>();
            if (offset == Ad5560Command)
            {
                // Bits 23+ch select the channels, bits 22:16 the AD5560 register.
                for (int channel = 0; channel < 8; channel++)
                {
                    if ((value & (1u << (23 + channel))) != 0) cells.Add((uint)channel << 8 | (value >> 16 & 0x7F));
                }
            }
            else
            {
                cells.Add(value >> 16 & 0x7FFF);
            }
            foreach (uint cell in cells)
            {
                if (read)
                {
                    uint stored;
                    device.Fifo.Enqueue(device.Cells.TryGetValue(cell, out stored) ? stored : 0);
                }
                else
                {
                    device.Cells[cell] = value & 0xFFFF;
                    if (offset == Ad5560Command && (cell & 0x7F) == 0x08) device.Cells[cell & ~0x7Fu | 0x50] = value & 0xFFFF;
                }
            }
        }
    }
}
