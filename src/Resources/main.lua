-- Shared by the search and parser scripts: the video site and the helpers they call (looked up when called,
-- so requiring this after them is fine).
SITE = 'https://www.youtube.com'
local U = CS.Evmeria.Youtube.Utils
Hap, IO, Json, Re, Ytb = U.HapExt, U.IOExt, U.JsonPathExt, U.ReExt, U.YtbExt

-- The nodes under node matching a CSS selector, as a Lua list ({} when none; elements_of throws then).
function all_of(node, sel)
	local r = {}
	if Hap.first_of(node, sel) then
		local a = Hap.elements_of(node, sel)
		for i = 0, a.Length - 1 do r[#r + 1] = a[i] end
	end
	return r
end

-- The text of the first node matching sel, or nil.
function text_at(node, sel)
	local n = Hap.first_of(node, sel)
	return n and Hap.text_of(n)
end

-- An attribute of the first node matching sel, or nil.
function attr_at(node, sel, name)
	local n = Hap.first_of(node, sel)
	return n and Hap.attr_of(n, name)
end
