// Stand-in for DOTween's UI module assembly. DotweenExport loads it by name and lists its public
// types for xLua; the game's scripts call none of them, so it holds none.
